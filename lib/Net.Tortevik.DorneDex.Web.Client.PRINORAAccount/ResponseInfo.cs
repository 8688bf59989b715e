namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): ResponseInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "ResponseInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Common")]
	public partial class ResponseInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Same shape as RestResponseVoid but a different contract namespace, so one cannot be read
		/// as the other.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }
	}
}
