namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobRunItemREST.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobRunItemREST", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class JobRunItemREST : RestResponseOfBackupItemInfobOqN8xRA
	{
	}
}
