namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): CheckUpdateResult.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "CheckUpdateResult", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Update")]
	public partial class CheckUpdateResult : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Unknown members survive a round trip here.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Defaults to false when the element is missing.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool IsUpdateAvailable { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AgentVersion Version { get; set; }

		/// <summary>
		/// A plain string, with no URL check when it is deserialized.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string DownloadUrl { get; set; }
	}
}
