namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Data contract of the web service (RestoreTrace): RestoreListRequest.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestoreListRequest", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Restore")]
	public partial class RestoreListRequest : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Each filter is an array or nullable, so any of them can be left off the wire.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public RestoreStatus[] RestoreStatuses { get; set; }

		[System.Runtime.Serialization.DataMember]
		public DateTimeInterval StartTimeInterval { get; set; }

		/// <summary>
		/// Null is sent as nil, which is different from a 0 limit.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int? Limit { get; set; }
	}
}
