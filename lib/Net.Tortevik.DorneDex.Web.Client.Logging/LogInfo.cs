namespace Net.Tortevik.DorneDex.Web.Client.Logging
{
	/// <summary>
	/// Data contract of the web service (Logging): LogInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "LogInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class LogInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FileName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public byte[] Chunk { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int ChunkNumber { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsLastChunk { get; set; }

		/// <summary>
		/// Nullable, so a missing time arrives as null rather than DateTime.MinValue.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime? CreatedAt { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string SessionId { get; set; }

		/// <summary>
		/// A second byte array. It and Chunk count base64-encoded toward the same 64 MiB message
		/// limit.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public byte[] FileStream { get; set; }
	}
}
