namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Data contract of the web service (RestoreTrace): RestorePingInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestorePingInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Restore")]
	public partial class RestorePingInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long RestoreId { get; set; }

		/// <summary>
		/// Nullable, so a ping can be sent with no time.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime? PingAt { get; set; }
	}
}
