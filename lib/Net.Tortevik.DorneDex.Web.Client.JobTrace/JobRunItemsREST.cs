namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobRunItemsREST.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobRunItemsREST", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class JobRunItemsREST : RestResponseOfArrayOfBackupItemInfobOqN8xRA
	{
	}
}
