using System.Security.Cryptography;

namespace Net.Tortevik.DorneDex.Tools.Security
{
	/// <summary>
	/// The MD5 the product uses for checksums of backup files (compared with the checksums the
	/// storage services report), never for security.
	/// </summary>
	public static class CustomMD5
	{
		public static MD5 Create()
		{
			return MD5.Create();
		}
	}
}
