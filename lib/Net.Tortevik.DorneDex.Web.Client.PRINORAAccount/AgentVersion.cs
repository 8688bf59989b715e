namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): the agent's version and system information.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentVersion", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentVersion : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Used in requests and also in the CheckUpdateInfo and LicenseResponseDataInfo replies.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int MajorVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int MinorVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int PatchVersion { get; set; }

		/// <summary>
		/// Nullable, unlike the flat RevisionVersion ints elsewhere, so null here is distinct from
		/// 0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int? RevisionVersion { get; set; }

		/// <summary>
		/// Travels as literal XML.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.Xml.XmlElement SystemInfo { get; set; }
	}
}
