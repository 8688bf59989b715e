namespace Net.Tortevik.DorneDex.Web.Client.BackupLog
{
	/// <summary>
	/// Data contract of the web service (BackupLog): JobRunUploadResultsREST.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobRunUploadResultsREST", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class JobRunUploadResultsREST : RestResponseOfArrayOfBackupObjectInfobOqN8xRA
	{
	}
}
