namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): the pages (relative to the service's home page) to renew a subscription, buy a licence and download the newest allowed version.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "LicenseEndPointInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License")]
	public partial class LicenseEndPointInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string RenewSubscriptionsUrl { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string PurcheseLicenseUrl { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string DownloadMaxAllowedVersionUrl { get; set; }
	}
}
