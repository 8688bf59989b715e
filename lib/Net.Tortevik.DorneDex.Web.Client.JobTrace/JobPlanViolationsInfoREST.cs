namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobPlanViolationsInfoREST.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobPlanViolationsInfoREST", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class JobPlanViolationsInfoREST : RestResponseOfJobPlanViolationsInfobOqN8xRA
	{
	}
}
