namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Answer of a web service call: success flag, error message and the BackupItemInfo it returned.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestResponseOfBackupItemInfobOqN8xRA", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class RestResponseOfBackupItemInfobOqN8xRA : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public BackupItemInfo Data { get; set; }
	}
}
