namespace Net.Tortevik.DorneDex.Web.Client.MonitoringDataBase
{
	/// <summary>
	/// Data contract of the web service (MonitoringDataBase): StateDbmsInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "StateDbmsInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Log.StateDbms")]
	public partial class StateDbmsInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Members the other side adds are stored here and written back on a round trip, so they
		/// survive.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public StateActivityDbms StateActivityDbms { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ServerName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime StateDate { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime TimePreviosStateChange { get; set; }

		[System.Runtime.Serialization.DataMember]
		public ServerType ServerType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorDetail { get; set; }
	}
}
