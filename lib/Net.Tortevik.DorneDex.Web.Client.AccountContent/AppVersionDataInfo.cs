namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): a version of the application as the update check gives it; the revision may be missing.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AppVersionDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Update")]
	public partial class AppVersionDataInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int MajorVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int MinorVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int PatchVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int? RevisionVersion { get; set; }
	}
}
