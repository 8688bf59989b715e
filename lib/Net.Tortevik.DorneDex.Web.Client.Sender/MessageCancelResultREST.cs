namespace Net.Tortevik.DorneDex.Web.Client.Sender
{
	/// <summary>
	/// Answer of a web service call: success flag, error message and the Net.Tortevik.DorneDex.Messages.Client.Core.MessageCancelResult it returned.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "MessageCancelResultREST", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class MessageCancelResultREST : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public Net.Tortevik.DorneDex.Messages.Client.Core.MessageCancelResult Data { get; set; }
	}
}
