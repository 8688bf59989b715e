namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAds
{
	/// <summary>
	/// Data contract of the web service (PRINORAAds): AdsInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AdsInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class AdsInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Content { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string NavigateUrl { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsVisible { get; set; }

		/// <summary>
		/// An absent height reads as 0.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int Height { get; set; }

		/// <summary>
		/// Serialized as xs:duration, for example 90 seconds as PT1M30S. Null when none is sent.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.TimeSpan? RequestInterval { get; set; }
	}
}
