namespace Net.Tortevik.DorneDex.Web.Client.QuickListener
{
	/// <summary>
	/// Data contract of the web service (QuickListener): CheckupResult.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "CheckupResult", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Core")]
	public partial class CheckupResult : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int AgentId { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool HasMessages { get; set; }

		/// <summary>
		/// Null when the service leaves the element out; check it before reading CheckInterval or
		/// CheckDuration.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public RequestParameters RequestParameters { get; set; }

		/// <summary>
		/// Nullable, so an absent time stays null rather than taking the DateTime default.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime? CreatedDateUtc { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string RequestTag { get; set; }
	}
}
