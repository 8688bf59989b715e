namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): the answer of an update check: the highest version the agent may take, the reasons when it may not, and the release.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "UpdateResultDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Update")]
	public partial class UpdateResultDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AppVersionDataInfo MaxVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Reasons { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AppReleaseInfoDto ReleaseInfo { get; set; }
	}
}
