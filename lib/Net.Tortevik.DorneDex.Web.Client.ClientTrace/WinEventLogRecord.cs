namespace Net.Tortevik.DorneDex.Web.Client.ClientTrace
{
	/// <summary>
	/// Data contract of the web service (ClientTrace): WinEventLogRecord.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "WinEventLogRecord", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class WinEventLogRecord : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Unknown members from the service are kept here and sent back when the record is sent
		/// again.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int EventId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public WinEventLogEntryType LogEntryType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string SourceName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string StackTrace { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Details { get; set; }

		/// <summary>
		/// The DateTime Kind decides the offset written: Utc gives Z, Local gives the local offset,
		/// Unspecified gives none.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime? CreatedAt { get; set; }

		[System.Runtime.Serialization.DataMember]
		public WinEventLogEntryType EntryType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool? Visible { get; set; }

		/// <summary>
		/// Sent base64-encoded. A null array and an empty array stay distinct on the wire.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public byte[] MessageHash { get; set; }

		[System.Runtime.Serialization.DataMember]
		public WinEventLogParameter[] Parameters { get; set; }
	}
}
