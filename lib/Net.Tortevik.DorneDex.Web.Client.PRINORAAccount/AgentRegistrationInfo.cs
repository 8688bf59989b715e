namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): AgentRegistrationInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentRegistrationInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentRegistrationInfo : BaseSignedInfo
	{
		[System.Runtime.Serialization.DataMember]
		public string AgentName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public Net.Tortevik.DorneDex.Web.Client.AccountContent.ApplicationType ApplicationType { get; set; }

		/// <summary>
		/// The version is sent twice, as these four ints and as AgentVersion. Here a missing
		/// revision must go out as 0, while AgentVersion can carry null. For example, 2.5.1 is sent
		/// as 2.5.1.0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int MajorVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int MinorVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int PatchVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int RevisionVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public AgentVersion AgentVersion { get; set; }

		[System.Runtime.Serialization.DataMember]
		public PrinoraApplicationStage Stage { get; set; }
	}
}
