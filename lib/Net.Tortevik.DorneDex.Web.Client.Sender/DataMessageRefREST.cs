namespace Net.Tortevik.DorneDex.Web.Client.Sender
{
	/// <summary>
	/// Answer of a web service call: success flag, error message and the Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef it returned.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DataMessageRefREST", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class DataMessageRefREST : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public Net.Tortevik.DorneDex.Messages.Client.Core.DataMessageRef Data { get; set; }
	}
}
