namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): what the licence allows besides the features.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "LicenseFeaturePermissions", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License")]
	public partial class LicenseFeaturePermissions : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool AllowKnowleadgeBaseUrl { get; set; }
	}
}
