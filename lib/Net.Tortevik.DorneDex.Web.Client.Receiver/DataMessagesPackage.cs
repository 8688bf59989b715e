namespace Net.Tortevik.DorneDex.Web.Client.Receiver
{
	/// <summary>
	/// Data contract of the web service (Receiver): DataMessagesPackage.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DataMessagesPackage", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Core")]
	public partial class DataMessagesPackage : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Null, not an empty array, when the element is absent from the message.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public Net.Tortevik.DorneDex.Messages.Client.Core.DataMessage[] Messages { get; set; }

		/// <summary>
		/// Without IsRequired, a missing RequestTag reads as null.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string RequestTag { get; set; }
	}
}
