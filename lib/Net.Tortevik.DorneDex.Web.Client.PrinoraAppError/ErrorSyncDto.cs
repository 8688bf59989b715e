namespace Net.Tortevik.DorneDex.Web.Client.PrinoraAppError
{
	/// <summary>
	/// Data contract of the web service (PrinoraAppError): ErrorSyncDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "ErrorSyncDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class ErrorSyncDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.Guid InstallationId { get; set; }

		/// <summary>
		/// ErrorHashes and Errors are sent side by side. Null arrays go out as nil, empty ones as
		/// empty lists.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string[] ErrorHashes { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.Guid InstallationKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public ErrorHashSyncDto[] Errors { get; set; }
	}
}
