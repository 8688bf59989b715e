namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): XElementREST.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "XElementREST", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class XElementREST : RestResponseOfXElementg0J7U6Qr
	{
	}
}
