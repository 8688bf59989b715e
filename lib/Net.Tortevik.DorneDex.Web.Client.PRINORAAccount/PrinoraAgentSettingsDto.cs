namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): PrinoraAgentSettingsDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "PrinoraAgentSettingsDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class PrinoraAgentSettingsDto : BaseSignedInfo
	{
		/// <summary>
		/// The JSON is carried as opaque text, and the contract does not check its syntax.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string SettingsJson { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string DownAlertEmailTo { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsActiveDownAlert { get; set; }
	}
}
