namespace Net.Tortevik.DorneDex.Web.Client.ClientTrace
{
	/// <summary>
	/// Data contract of the web service (ClientTrace): a named value of a Windows event log record.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "WinEventLogParameter", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class WinEventLogParameter : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Name { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Value { get; set; }
	}
}
