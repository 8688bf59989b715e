namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Answer of a web service call: success flag, error message.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestResponseVoid", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class RestResponseVoid : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// There is no payload; the outcome is carried only by IsSuccess and ErrorMessage.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		/// <summary>
		/// Without IsRequired, this reads as null when the service leaves it out.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }
	}
}
