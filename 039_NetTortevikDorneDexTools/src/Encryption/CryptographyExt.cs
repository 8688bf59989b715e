/*
 * Wraps Cryptography.Encrypt and Decrypt as string extensions keyed by one fixed password.
 * Encrypted text carries a "Code:" prefix so DecryptString can tell it from plain text.
 */
using System;

namespace Net.Tortevik.DorneDex.Tools.Encryption
{
    public static class CryptographyExt
    {
        private readonly static char[] Password = "ENCRYPTION_KEY_PLACEHOLDER".ToCharArray();

        public static string EncryptString(this string s, bool addPrefix = true)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            return addPrefix? "Code:" + Cryptography.Encrypt(s, new string(Password)) : Cryptography.Encrypt(s, new string(Password));
        }

        public static string DecryptString(this string s, bool checkPrefix = true)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            if (checkPrefix)
            {
                // Text without the prefix is treated as never encrypted and returned unchanged, so
                // DecryptString can be called on mixed values.
                if (s.StartsWith("Code:"))
                    s = s.Remove(0, "Code:".Length);
                else
                    return s;

                // Input of exactly "Code:" becomes empty here and is returned empty rather than
                // passed to Decrypt.
                if (string.IsNullOrEmpty(s))
                    return s;
            }

            return Cryptography.Decrypt(s, new string(Password));
        }
    }
}
