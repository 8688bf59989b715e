namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): LicenseRequestDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "LicenseRequestDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License")]
	public partial class LicenseRequestDataInfo : BaseSignedInfo
	{
		/// <summary>
		/// Null keys are still sent, as nil elements.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string LicenseKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ActivationKey { get; set; }
	}
}
