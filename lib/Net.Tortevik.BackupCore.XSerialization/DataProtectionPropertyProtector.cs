using System;
using System.Security.Cryptography;
using System.Text;

namespace Net.Tortevik.BackupCore.XSerialization
{
	/// <summary>
	/// The serializer's own protector: the data protection of the computer the program runs on
	/// (DPAPI on Windows, Mono's key store elsewhere), with the property's name as entropy, so the
	/// text is only readable on that computer and for that property.
	/// </summary>
	public class DataProtectionPropertyProtector : IPropertyProtector
	{
		private readonly byte[] _entropy;

		public DataProtectionPropertyProtector(string name)
		{
			_entropy = Encoding.UTF8.GetBytes(name ?? string.Empty);
		}

		public string Protect(string value)
		{
			var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), _entropy, DataProtectionScope.LocalMachine);
			return Convert.ToBase64String(data);
		}

		public string Unprotect(string protectedValue)
		{
			var data = ProtectedData.Unprotect(Convert.FromBase64String(protectedValue), _entropy, DataProtectionScope.LocalMachine);
			return Encoding.UTF8.GetString(data);
		}
	}
}
