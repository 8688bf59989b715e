namespace Net.Tortevik.DorneDex.Web.Client.BackupLog
{
	/// <summary>
	/// Data contract of the web service (BackupLog): RestResponseVoid.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestResponseVoid", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class RestResponseVoid : RestResponseOfanyType
	{
	}
}
