namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): AgentProfile.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentProfile", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AgentProfile : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int Version { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string WorkingDir { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsActiveMonitoring { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsActiveMonitoringConnection { get; set; }

		/// <summary>
		/// Nullable on purpose: null, meaning absent, is distinct from false.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool? CollectDataOnlyForDatabasesFromBackupJobs { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int AgentId { get; set; }

		/// <summary>
		/// Arrays come back null, not empty, when the element is missing.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public WinEventLogEntryType[] EventLogEntryTypes { get; set; }

		[System.Runtime.Serialization.DataMember]
		public FeatureInfo[] Features { get; set; }

		/// <summary>
		/// The only place the SOAP contract delivers PlanInfo.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public PlanInfo Plan { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool WriteLogsInSilentMode { get; set; }
	}
}
