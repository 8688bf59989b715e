namespace Net.Tortevik.DorneDex.Web.Client.QuickListener
{
	/// <summary>
	/// Data contract of the web service (QuickListener): RequestParameters.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RequestParameters", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Core")]
	public partial class RequestParameters : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Plain ints: a member missing from the message reads as 0, which cannot be told apart
		/// from a sent 0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int CheckInterval { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int CheckDuration { get; set; }
	}
}
