using System.Security.Cryptography;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Xunit;

namespace Tests.Tools
{
	public class CryptographyExtTests
	{
		[Theory]
		[InlineData("secret", true)]
		[InlineData("пароль с пробелами", true)]
		[InlineData("<Plan Name=\"x\"/>", false)]
		public void EncryptString_RoundTrips_WithAndWithoutThePrefix(string value, bool prefix)
		{
			var encrypted = value.EncryptString(prefix);

			Assert.Equal(prefix, encrypted.StartsWith("Code:"));
			Assert.DoesNotContain(value, encrypted);
			// Two encryptions of one value differ, so compare by decrypting, never by the
			// encrypted text.
			Assert.NotEqual(encrypted, value.EncryptString(prefix));
			Assert.Equal(value, encrypted.DecryptString(prefix));
		}

		[Theory]
		[InlineData(null)]
		[InlineData("")]
		[InlineData("plain text")]
		[InlineData("Code:")]
		public void DecryptString_LeavesEmptyAndUnprefixedValuesAsTheyAre(string value)
		{
			// "Code:" alone decrypts to an empty string. Null, empty and unprefixed text come back
			// unchanged.
			Assert.Equal(value == "Code:" ? "" : value, value.DecryptString());
			if (string.IsNullOrEmpty(value))
				Assert.Equal(value, value.EncryptString());
		}

		[Fact]
		public void DecryptString_OfAChangedValue_Throws()
		{
			var encrypted = "secret".EncryptString();
			var chars = encrypted.ToCharArray();
			// Changing one character after the prefix must make decryption throw, not return other
			// text.
			chars[10] = chars[10] == 'A' ? 'B' : 'A';

			Assert.Throws<CryptographicException>(() => new string(chars).DecryptString());
		}

		[Theory]
		[InlineData("Code:byR12u6Kp8deiniC685ApIKa6OGQt9ix5NX4RU4H40w3jvkWzqvlrAkD4i+D08J0DoyNhsyXLVCbRrdm9fBa+yuKnthAk+ZwYtUQPMxEtB0=")]
		[InlineData("Code:REBEX_LICENSE_KEY_PLACEHOLDER")]
		public void DecryptString_OfAStringTheCodeHoldsEncrypted_GivesNullWithoutThrowing(string held)
		{
			// These must give null without throwing, whatever decryption makes of them.
			Assert.Null(held.DecryptString(true));
		}

		[Fact]
		public void Sign_IsStablePerKeyAndOsSignature()
		{
			Assert.Equal(Cryptography.Sign("agent", "os"), Cryptography.Sign("agent", "os"));
			Assert.NotEqual(Cryptography.Sign("agent", "os"), Cryptography.Sign("agent", "os2"));
			// The one-argument Sign still differs by key.
			Assert.NotEqual(Cryptography.Sign("agent"), Cryptography.Sign("agent2"));
		}
	}
}
