/*
 * Converts between SecureString and plain strings in both directions, returning null for null
 * input.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DorneDex.App.Context.Tools {
    public static class StringTools {
        public static string ToPlainString(SecureString value) {
            if (value == null) return null;
            var p = IntPtr.Zero;
            try {
                p = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(p);
            }
            finally {
                Marshal.ZeroFreeGlobalAllocUnicode(p);
            }
        }

        public static bool IsNullOrEmpty(SecureString value) {
            return value == null || value.Length == 0;
        }

        public static SecureString ToSecureString(string value) {
            if (value == null) return null;
            var p = new SecureString();
            foreach (var c in value)
                p.AppendChar(c);
            // The caller owns the returned SecureString, which is still writable because
            // MakeReadOnly is never called.
            return p;
        }
    }
}
