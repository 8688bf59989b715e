namespace Net.Tortevik.DorneDex.Web.Client.PrinoraAppError
{
	/// <summary>
	/// Data contract of the web service (PrinoraAppError): TraceAppErrorResponseDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "TraceAppErrorResponseDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class TraceAppErrorResponseDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// Name and Namespace in the attribute must match the service's contract exactly, or the
		/// service's members no longer bind to this type.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		/// <summary>
		/// A plain long: a missing ErrorId reads as 0, not as null.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long ErrorId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsNeedFullInfo { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsLogEnabled { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsInstallationLogEnabled { get; set; }
	}
}
