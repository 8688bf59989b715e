namespace Net.Tortevik.DorneDex.Tools.Encryption
{
	/// <summary>
	/// Protection of values the desktop apps hand to the service for keeping: encrypted with the
	/// product's master key (CryptographyExt's), marked with its "Code:" prefix, so the service
	/// reads them back with DecryptString wherever it keeps them.
	/// </summary>
	public static class ProtectorUtils
	{
		/// <summary>The value encrypted with the master key; null and empty stay as they are.</summary>
		public static string EncryptWithMasterKey(string value)
		{
			return value.EncryptString();
		}
	}
}
