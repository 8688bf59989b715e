namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): AgentVersion.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentVersion", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentVersion : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// DataContractSerializer does not run constructors, so neither constructor affects
		/// deserialized instances.
		/// </summary>
		public AgentVersion()
		{
		}

		/// <summary>
		/// Sets only the four numbers. ApplicationType keeps its default and SessionId and
		/// SystemInfo stay null.
		/// </summary>
		public AgentVersion(int majorVersion, int minorVersion, int patchVersion, int revisionVersion)
		{
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;
			PatchVersion = patchVersion;
			RevisionVersion = revisionVersion;
		}

		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int MajorVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int MinorVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int PatchVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int RevisionVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public ApplicationType ApplicationType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.Guid? SessionId { get; set; }

		/// <summary>
		/// Carries an arbitrary XML fragment, which this contract does not validate.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.Xml.XmlElement SystemInfo { get; set; }
	}
}
