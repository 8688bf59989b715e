namespace Net.Tortevik.DorneDex.Web.Client.PrinoraAppError
{
	/// <summary>
	/// Data contract of the web service (PrinoraAppError): AppErrorDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AppErrorDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AppErrorDataInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Message { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string StackTrace { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Source { get; set; }

		/// <summary>
		/// Both are non-nullable, so an omitted one reads as DateTime.MinValue.
		/// DataContractSerializer writes the DateTime kind, so Utc and Local values differ on the
		/// wire.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime CreatedAt { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime TimeStamp { get; set; }

		/// <summary>
		/// This namespace's AppVersionDataInfo, not the AccountContent one that AppErrorDto uses.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public AppVersionDataInfo AppVersionDataInfo { get; set; }
	}
}
