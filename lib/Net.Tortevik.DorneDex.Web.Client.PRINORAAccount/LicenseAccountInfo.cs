namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): the account the licence belongs to.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "LicenseAccountInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License")]
	public partial class LicenseAccountInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Name { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Email { get; set; }
	}
}
