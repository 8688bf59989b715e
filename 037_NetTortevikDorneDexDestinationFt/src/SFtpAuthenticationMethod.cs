/*
 * Combinable authentication-method bit flags, stored in one byte.
 */
namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
    using System;

    [Flags]
    public enum SFtpAuthenticationMethod : Byte
    {
        Password = 1 << 0,
        /// <summary>
        /// Value 4, so Password | PublicKey equals 5.
        /// </summary>
        PublicKey = 1 << 2
    }
}
