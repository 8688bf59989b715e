namespace Net.Tortevik.DorneDex.Web.Client.RestoreTrace
{
	/// <summary>
	/// Data contract of the web service (RestoreTrace): RestoreRunParameters.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestoreRunParameters", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Restore")]
	public partial class RestoreRunParameters : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// BeginRestore returns this, and its RestoreId is the value that the progress, ping and
		/// end infos carry.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public long RestoreId { get; set; }
	}
}
