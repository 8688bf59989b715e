namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): CheckUpdateRequestInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "CheckUpdateRequestInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Update")]
	public partial class CheckUpdateRequestInfo : BaseSignedInfo
	{
		/// <summary>
		/// The same four version ints as AgentRegistrationInfo. The revision is not nullable, so
		/// 3.1.4 goes out as 3.1.4.0.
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
		public PrinoraApplicationStage Stage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public UpdateMode Mode { get; set; }
	}
}
