namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Data contract of the web service (RestoreTrace): RestoreItemInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestoreItemInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Restore")]
	public partial class RestoreItemInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long RestoreId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long? MessageId { get; set; }

		/// <summary>
		/// The wire name is the property name, here RestoreStatus and not Status as in the other
		/// restore types; renaming the property breaks the contract.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public RestoreStatus RestoreStatus { get; set; }

		/// <summary>
		/// Not nullable, unlike EndTime.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime StartTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? EndTime { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long BackupObjectId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }
	}
}
