using System.Text;

namespace Net.Tortevik.DorneDex.Network.SSH.Key
{
	/// <summary>
	/// Private keys are kept in the job settings as the key file's text.
	/// </summary>
	public static class SshKeyTools
	{
		/// <summary>The key file's text as bytes (UTF-8); null or empty gives null (no key).</summary>
		public static byte[] ToByteArray(string privateKey)
		{
			return string.IsNullOrEmpty(privateKey) ? null : Encoding.UTF8.GetBytes(privateKey);
		}
	}
}
