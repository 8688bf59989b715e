namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): LicenseResponseDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "LicenseResponseDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License")]
	public partial class LicenseResponseDataInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public LicenseType LicenseType { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? ExpirationDate { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }
	}
}
