namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): ImportJobRequestDto.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "ImportJobRequestDto", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class ImportJobRequestDto : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Carried as a plain string, and the serializer does not parse or check the JSON.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string JobDataJson { get; set; }
	}
}
