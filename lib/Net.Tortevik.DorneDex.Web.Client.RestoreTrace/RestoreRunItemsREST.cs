namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Answer of a web service call: success flag, error message and the RestoreItemInfo[] it returned.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestoreRunItemsREST", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class RestoreRunItemsREST : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public RestoreItemInfo[] Data { get; set; }
	}
}
