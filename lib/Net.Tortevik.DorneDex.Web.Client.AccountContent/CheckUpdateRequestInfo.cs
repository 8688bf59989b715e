namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): CheckUpdateRequestInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "CheckUpdateRequestInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Update")]
	public partial class CheckUpdateRequestInfo : AbstractSignedInfo
	{
		/// <summary>
		/// Serialized under the Update namespace. The inherited base members use the Content
		/// namespace.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public UpdateMode UpdateMode { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AgentVersion AgentVersion { get; set; }
	}
}
