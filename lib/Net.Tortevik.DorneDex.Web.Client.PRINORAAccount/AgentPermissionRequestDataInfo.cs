namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): AgentPermissionRequestDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentPermissionRequestDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License")]
	public partial class AgentPermissionRequestDataInfo : BaseSignedInfo
	{
	}
}
