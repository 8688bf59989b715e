namespace Net.Tortevik.DorneDex.Defs.Communication
{
	/// <summary>
	/// How a job's SSH tunnel logs in to the SSH server. The numbers match the contract's and the
	/// desktop apps' AuthenticationMethod (Password = 1, PublicKey = 4), which are cast to and from it.
	/// </summary>
	public enum SshAuthenticationMethod : byte
	{
		ByPassword = 1,
		ByPrivateKey = 4
	}
}
