namespace Net.Tortevik.DorneDex.Web.Client.Logging
{
	/// <summary>
	/// Data contract of the web service (Logging): SendLogInfoDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "SendLogInfoDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class SendLogInfoDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Email { get; set; }

		/// <summary>
		/// The nested LogInfo is written inside this message, so its byte arrays share this call's
		/// size limit.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public LogInfo LogInfo { get; set; }
	}
}
