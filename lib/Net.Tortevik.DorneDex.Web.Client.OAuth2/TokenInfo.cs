namespace Net.Tortevik.DorneDex.Web.Client.OAuth2
{
	/// <summary>
	/// Data contract of the web service (OAuth2): TokenInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "TokenInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Log.OAuth")]
	public partial class TokenInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AccessToken { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string TokenType { get; set; }

		/// <summary>
		/// Not nullable, so a value the reply omits deserializes as DateTime.MinValue, not null.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime CreatedAt { get; set; }

		/// <summary>
		/// Null when the service sends no value.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime? ExpiresAt { get; set; }
	}
}
