namespace Net.Tortevik.PRINORA.Context.Model.Security
{
	/// <summary>How a login is made (the contract's values: Manual 0, Password 1, PublicKey 4).</summary>
	public enum AuthenticationMethod : byte
	{
		Manual = 0,
		Password = 1,
		Key = 4
	}
}
