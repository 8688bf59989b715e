namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): CheckUpdateInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "CheckUpdateInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Update")]
	public partial class CheckUpdateInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsUpdateAvailable { get; set; }

		/// <summary>
		/// A plain string. Nothing here checks that it is a valid URL.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string DownloadUrl { get; set; }

		/// <summary>
		/// Two independent versions. Either is null when the reply omits it.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public AgentVersion LastVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AgentVersion MaxAllowedVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AppReleaseInfoDto ReleaseInfo { get; set; }
	}
}
