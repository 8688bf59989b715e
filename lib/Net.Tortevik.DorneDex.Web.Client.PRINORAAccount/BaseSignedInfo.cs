namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Base of the requests that carry the agent's signature data.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "BaseSignedInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class BaseSignedInfo : System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Derived request types inherit this ExtensionData. Base members are written before
		/// derived ones.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public System.Guid InstallationId { get; set; }

		/// <summary>
		/// Not a DataMember, so subscribers are never serialized.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			// The null-conditional reads the delegate once, so a handler removed in between cannot
			// cause a NullReferenceException.
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		[System.Runtime.Serialization.DataMember]
		public string AgentKey { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string AccessToken { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string OsSignature { get; set; }
	}
}
