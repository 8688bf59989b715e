using System;
using System.Security;

namespace Net.Tortevik.DorneDex.Tools
{
	public static class SecureStringTools
	{
		public static SecureString ToSecureString(string value) => StringTools.ToSecureString(value);

		public static bool IsNullOrEmpty(SecureString value) => value == null || value.Length == 0;

		/// <summary>
		/// Compares the texts of two secure strings; two nulls are equal, a null and an empty
		/// string are not.
		/// </summary>
		public static bool Equals(SecureString a, SecureString b, StringComparison comparison)
		{
			if (a == null || b == null)
				return a == null && b == null;
			return string.Equals(a.ToPlainString(), b.ToPlainString(), comparison);
		}
	}
}
