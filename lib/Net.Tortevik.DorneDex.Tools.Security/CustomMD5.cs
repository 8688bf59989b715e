using System.Security.Cryptography;

namespace Net.Tortevik.DorneDex.Tools.Security
{
	/// <summary>
	/// The MD5 that checksums of files are made with (the destinations compare them with the MD5
	/// their service reports).
	/// </summary>
	public static class CustomMD5
	{
		public static HashAlgorithm Create() => MD5.Create();
	}
}
