namespace Net.Tortevik.DorneDex.Web.Client.Logging
{
	/// <summary>
	/// Data contract of the web service (Logging): FileChunkInfoDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "FileChunkInfoDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class FileChunkInfoDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FileId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string FileName { get; set; }

		/// <summary>
		/// Byte arrays go as base64, which grows them by a third. Under the 64 MiB message limit,
		/// one chunk must stay below about 48 MiB.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public byte[] Chunk { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int ChunkNumber { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsLastChunk { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string SessionId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public byte[] ChunkContent { get; set; }
	}
}
