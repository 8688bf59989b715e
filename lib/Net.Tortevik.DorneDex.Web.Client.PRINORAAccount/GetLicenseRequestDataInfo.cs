namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): GetLicenseRequestDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "GetLicenseRequestDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License")]
	public partial class GetLicenseRequestDataInfo : BaseSignedInfo
	{

		[System.Runtime.Serialization.DataMember]
		public PrinoraApplicationStage Stage { get; set; }
	}
}
