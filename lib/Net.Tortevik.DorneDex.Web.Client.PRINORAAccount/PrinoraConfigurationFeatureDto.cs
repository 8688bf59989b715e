namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): PrinoraConfigurationFeatureDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "PrinoraConfigurationFeatureDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class PrinoraConfigurationFeatureDto : BaseSignedInfo
	{
		/// <summary>
		/// Free text. A name the service does not know is not rejected on this side.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string FeatureName { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsUsed { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Configuration { get; set; }
	}
}
