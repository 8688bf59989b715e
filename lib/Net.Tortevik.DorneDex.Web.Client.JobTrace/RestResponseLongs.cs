namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): RestResponseLongs.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestResponseLongs", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class RestResponseLongs : RestResponseOfArrayOflonguHEDJ7Dj
	{
	}
}
