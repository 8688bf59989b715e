namespace Net.Tortevik.DorneDex.Web.Client.PrinoraAppError
{
	/// <summary>
	/// Data contract of the web service (PrinoraAppError): ErrorSyncResponseDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "ErrorSyncResponseDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class ErrorSyncResponseDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Null, not empty, when omitted, so guard before iterating. IsInstallationLogEnabled reads
		/// false when absent.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string[] KnownErrorHashes { get; set; }

		[System.Runtime.Serialization.DataMember]
		public ErrorHashSyncDto[] Errors { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsInstallationLogEnabled { get; set; }
	}
}
