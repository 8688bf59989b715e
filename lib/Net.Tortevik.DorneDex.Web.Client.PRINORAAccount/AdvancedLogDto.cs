namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): AdvancedLogDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AdvancedLogDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AdvancedLogDto : BaseSignedInfo
	{
		/// <summary>
		/// The inherited BaseSignedInfo members are serialized before these.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string LogFileName { get; set; }

		/// <summary>
		/// Sent as base64, so a 30,000-byte log becomes 40,000 characters on the wire.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public byte[] LogData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.Guid SessionId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.Xml.XmlElement SystemInfo { get; set; }
	}
}
