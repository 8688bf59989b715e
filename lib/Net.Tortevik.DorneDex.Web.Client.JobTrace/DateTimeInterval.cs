namespace Net.Tortevik.DorneDex.Web.Client.JobTrace
{
	/// <summary>
	/// Data contract of the web service (JobTrace): DateTimeInterval.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DateTimeInterval", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Common")]
	public partial class DateTimeInterval : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Either bound can be null on its own. Nothing here checks that MinValue is not after
		/// MaxValue.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.DateTime? MinValue { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.DateTime? MaxValue { get; set; }
	}
}
