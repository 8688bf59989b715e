namespace Net.Tortevik.DorneDex.Web.Client.BackupLog
{
	/// <summary>
	/// Answer of a web service call: success flag, error message and the JobShortInfo it returned.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "RestResponseOfJobShortInfo4i7NCj55", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Web.Messages.Client.Contract")]
	public partial class RestResponseOfJobShortInfo4i7NCj55 : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool IsSuccess { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string ErrorMessage { get; set; }

		[System.Runtime.Serialization.DataMember]
		public JobShortInfo Data { get; set; }
	}
}
