namespace Net.Tortevik.DorneDex.Web.Client.DownloadTrace
{
	/// <summary>
	/// Data contract of the web service (DownloadTrace): DownloadRunParameters.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "DownloadRunParameters", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Download")]
	public partial class DownloadRunParameters : System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// BeginDownload returns this; its DownloadId is the one the later DownloadTrace calls
		/// take.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public long DownloadId { get; set; }
	}
}
