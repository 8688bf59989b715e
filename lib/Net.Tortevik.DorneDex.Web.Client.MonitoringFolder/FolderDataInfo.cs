namespace Net.Tortevik.DorneDex.Web.Client.MonitoringFolder
{
	/// <summary>
	/// Data contract of the web service (MonitoringFolder): FolderDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "FolderDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Log.MonitoringFolder")]
	public partial class FolderDataInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long FolderId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long FolderGlobalId { get; set; }

		/// <summary>
		/// ParentId is not nullable, so an absent element reads as 0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long ParentId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FolderName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime LastUpdate { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long Size { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsDeleteFolder { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime StateDate { get; set; }

		/// <summary>
		/// A flag kept beside Size instead of a nullable size, so Size always holds a number even
		/// when the flag is set.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool UnreliableSize { get; set; }
	}
}
