namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): where a release is downloaded from, its SHA-256 and its size.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AppReleaseInfoDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Update")]
	public partial class AppReleaseInfoDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string DownloadUrl { get; set; }

		[System.Runtime.Serialization.DataMember]
		public byte[] SHA256 { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long Size { get; set; }
	}
}
