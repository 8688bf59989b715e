namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): AgentPermissionDataInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "AgentPermissionDataInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Prinora.License")]
	public partial class AgentPermissionDataInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Null, not an empty array, when the reply carries no Features element.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public PrinoraFeatureDataInfo[] Features { get; set; }

		/// <summary>
		/// A separate AccessToken. This type does not derive from BaseSignedInfo.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string AccessToken { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool CanRun { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string Detail { get; set; }
	}
}
