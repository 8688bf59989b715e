namespace Net.Tortevik.DorneDex.Web.Client.AccountContent
{
	/// <summary>
	/// Data contract of the web service (AccountContent): PlanInfo.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "PlanInfo", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Content")]
	public partial class PlanInfo : System.Runtime.Serialization.IExtensibleDataObject
	{
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Passed as a string. This class does not parse it.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string PlanData { get; set; }

		[System.Runtime.Serialization.DataMember]
		public bool AllowMonitoring { get; set; }

		/// <summary>
		/// An int that defaults to 0 when absent. The contract states no unit.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int CheckTimeout { get; set; }
	}
}
