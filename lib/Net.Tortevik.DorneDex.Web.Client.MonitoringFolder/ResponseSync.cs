namespace Net.Tortevik.DorneDex.Web.Client.MonitoringFolder
{
	/// <summary>
	/// Data contract of the web service (MonitoringFolder): ResponseSync.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "ResponseSync", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Log.MonitoringFolder")]
	public partial class ResponseSync : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Holds members this client does not know, so they are written back unchanged if the
		/// object is sent again.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Property names are the wire names. A flag missing from the reply reads as false.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool IsSucces { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool CleanAndRecreateData { get; set; }
	}
}
