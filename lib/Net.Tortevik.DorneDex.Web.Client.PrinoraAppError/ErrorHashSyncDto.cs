namespace Net.Tortevik.DorneDex.Web.Client.PrinoraAppError
{
	/// <summary>
	/// Data contract of the web service (PrinoraAppError): the logging state of one error template
	/// (by its hash and the part of the product it came from), sent and returned by SyncErrorState.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "ErrorHashSyncDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class ErrorHashSyncDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorHash { get; set; }

		[System.Runtime.Serialization.DataMember]
		public Net.Tortevik.DorneDex.Log.ClientContent.LogSource ErrorSource { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsLogEnabled { get; set; }
	}
}
