namespace Net.Tortevik.DorneDex.Web.Client.BackupLog
{
	/// <summary>
	/// Data contract of the web service (BackupLog): JobRunsREST.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobRunsREST", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class JobRunsREST : RestResponseOfArrayOfBackupInfobOqN8xRA
	{
	}
}
