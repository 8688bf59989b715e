using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace Net.Tortevik.DorneDex.Tools.Encryption
{
	/// <summary>
	/// Encrypts and decrypts the values the program stores (through <see cref="CryptographyExt"/>),
	/// and signs the agent key sent to the web service.
	/// <para>
	/// A value is Base64 of: a 3-byte header ("DX", version 1), a 16-byte random IV, the AES-256-CBC
	/// cipher text, and an HMAC-SHA256 over header, IV and cipher text. The AES and HMAC keys come
	/// from the password through PBKDF2 and are cached per password.
	/// </para>
	/// <para>
	/// Text without this header (the strings that the code holds already encrypted by another
	/// tool) is not decoded: it gives null and a warning in the log, so that no program stops on
	/// it. Text with the header that does not authenticate (wrong password, changed text) throws
	/// <see cref="CryptographicException"/>.
	/// </para>
	/// </summary>
	public static class Cryptography
	{
		private static readonly byte[] Header = { (byte)'D', (byte)'X', 1 };
		private static readonly byte[] KeySalt = Encoding.ASCII.GetBytes("DorneDex.Tools.Encryption.v1");
		private const int KeyIterations = 10000;
		private const int IvLength = 16;
		private const int MacLength = 32;

		private static readonly ConcurrentDictionary<string, byte[]> KeyCache = new ConcurrentDictionary<string, byte[]>();

		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Encrypts <paramref name="plainText"/> with <paramref name="password"/>; a new IV each
		/// call, so the same text gives a different result each time.
		/// </summary>
		public static string Encrypt(string plainText, string password)
		{
			if (plainText == null)
				throw new ArgumentNullException(nameof(plainText));

			var keys = GetKeys(password);
			using (var aes = Aes.Create())
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				aes.Key = Slice(keys, 0, 32);
				aes.GenerateIV();

				byte[] cipher;
				using (var encryptor = aes.CreateEncryptor())
				{
					var plain = Encoding.UTF8.GetBytes(plainText);
					cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
				}

				var result = new byte[Header.Length + IvLength + cipher.Length + MacLength];
				Buffer.BlockCopy(Header, 0, result, 0, Header.Length);
				Buffer.BlockCopy(aes.IV, 0, result, Header.Length, IvLength);
				Buffer.BlockCopy(cipher, 0, result, Header.Length + IvLength, cipher.Length);
				var mac = ComputeMac(keys, result, result.Length - MacLength);
				Buffer.BlockCopy(mac, 0, result, result.Length - MacLength, MacLength);
				return Convert.ToBase64String(result);
			}
		}

		/// <summary>
		/// Decrypts a value made by <see cref="Encrypt"/> with the same password. Text in another
		/// format gives null (see the class remarks).
		/// </summary>
		public static string Decrypt(string cipherText, string password)
		{
			if (cipherText == null)
				throw new ArgumentNullException(nameof(cipherText));

			var data = TryFromBase64(cipherText);
			if (data == null || data.Length < Header.Length + IvLength + 16 + MacLength || !StartsWithHeader(data))
			{
				Log.Warn("{0}. The text is not in this program's format and is left undecoded.", nameof(Decrypt));
				return null;
			}

			var keys = GetKeys(password);
			var mac = ComputeMac(keys, data, data.Length - MacLength);
			if (!FixedTimeEquals(mac, 0, data, data.Length - MacLength, MacLength))
				throw new CryptographicException("The encrypted value does not match the key or was changed.");

			using (var aes = Aes.Create())
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				aes.Key = Slice(keys, 0, 32);
				aes.IV = Slice(data, Header.Length, IvLength);
				using (var decryptor = aes.CreateDecryptor())
				{
					var offset = Header.Length + IvLength;
					var plain = decryptor.TransformFinalBlock(data, offset, data.Length - offset - MacLength);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}

		/// <summary>
		/// Decrypts with the key built into the product. This build holds no such key: the strings
		/// passed here stay undecoded and the call gives null, with a warning in the log.
		/// </summary>
		public static string Decrypt(string cipherText)
		{
			Log.Warn("{0}. No built-in key in this build; the text is left undecoded.", nameof(Decrypt));
			return null;
		}

		/// <summary>
		/// Signs <paramref name="value"/>: Base64 of HMAC-SHA256 keyed by the value over
		/// <paramref name="osSignature"/> (empty when null). Same input, same result.
		/// </summary>
		public static string Sign(string value, string osSignature = null)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(value)))
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(osSignature ?? string.Empty)));
		}

		/// <summary>
		/// Checks a signature that the web service sent back: it must be the one <see cref="Sign"/>
		/// gives for <paramref name="value"/> (over no OS signature). An empty or missing signature is
		/// not valid.
		/// </summary>
		public static bool ValidSign(string signature, string value)
		{
			if (string.IsNullOrEmpty(signature) || value == null)
				return false;

			byte[] expected = Encoding.ASCII.GetBytes(Sign(value));
			byte[] actual = Encoding.ASCII.GetBytes(signature);
			if (expected.Length != actual.Length)
				return false;
			int diff = 0;
			for (int i = 0; i < expected.Length; i++)
				diff |= expected[i] ^ actual[i];
			return diff == 0;
		}

		private static byte[] GetKeys(string password)
		{
			if (password == null)
				throw new ArgumentNullException(nameof(password));

			return KeyCache.GetOrAdd(password, p =>
			{
				using (var kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(p), KeySalt, KeyIterations))
					return kdf.GetBytes(64);
			});
		}

		private static byte[] ComputeMac(byte[] keys, byte[] data, int count)
		{
			using (var hmac = new HMACSHA256(Slice(keys, 32, 32)))
				return hmac.ComputeHash(data, 0, count);
		}

		private static bool StartsWithHeader(byte[] data)
		{
			for (var i = 0; i < Header.Length; i++)
				if (data[i] != Header[i])
					return false;
			return true;
		}

		private static bool FixedTimeEquals(byte[] a, int aOffset, byte[] b, int bOffset, int count)
		{
			var diff = 0;
			for (var i = 0; i < count; i++)
				diff |= a[aOffset + i] ^ b[bOffset + i];
			return diff == 0;
		}

		private static byte[] Slice(byte[] source, int offset, int count)
		{
			var result = new byte[count];
			Buffer.BlockCopy(source, offset, result, 0, count);
			return result;
		}

		private static byte[] TryFromBase64(string text)
		{
			try
			{
				return Convert.FromBase64String(text);
			}
			catch (FormatException)
			{
				return null;
			}
		}
	}
}
