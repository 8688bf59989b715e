namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): FailureMailCondition.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "FailureMailCondition", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Backup")]
	public partial class FailureMailCondition : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool Enabled { get; set; }

		[System.Runtime.Serialization.DataMember]
		public int? FailureCount { get; set; }

		/// <summary>
		/// Sent as an xs:duration, so one hour becomes PT1H. Null leaves the interval unset.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.TimeSpan? Interval { get; set; }
	}
}
