namespace Net.Tortevik.DorneDex.Web.Client.PRINORAAccount
{
	/// <summary>
	/// Data contract of the web service (PRINORAAccount): UpdateMode, which releases an update
	/// check asks for (the stable line, or the premium agent's).
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "UpdateMode", Namespace = "http://schemas.datacontract.org/2004/07/Net.Tortevik.DorneDex.Messages.Client.Sql.Update")]
	public enum UpdateMode : int
	{
		[System.Runtime.Serialization.EnumMember]
		Stable = 2,

		[System.Runtime.Serialization.EnumMember]
		PremiumPRINORA = 3,
	}
}
