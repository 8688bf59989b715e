namespace Net.Tortevik.DorneDex.Web.Client.PrinoraAppError
{
	/// <summary>
	/// Data contract of the web service (PrinoraAppError): NlogConfigurationDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "NlogConfigurationDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class NlogConfigurationDataInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Configuration and NlogConfig are separate members; each binds only to its own wire name.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string Configuration { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsEnabled { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool Active { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int NlogIntervalUpdate { get; set; }

		/// <summary>
		/// Nullable, so a missing value reads as null; NlogIntervalUpdate is a plain int and reads
		/// as 0 instead.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int? TraceErrorInterval { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string NlogConfig { get; set; }
	}
}
