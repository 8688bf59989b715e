namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): JobPlanViolationsInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "JobPlanViolationsInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class JobPlanViolationsInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Carried as raw XML. Its content is not checked against any data contract and must be
		/// read with the XML API.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.Xml.XmlElement JobPlanViolations { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ForbiddenDetails { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? ServerTimeUTC { get; set; }
	}
}
