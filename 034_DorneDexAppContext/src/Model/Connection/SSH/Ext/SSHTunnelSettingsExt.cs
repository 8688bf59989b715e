/*
 * Extension helpers shared by ISSHTunnelSettings implementations: a field-by-field copy and the
 * checks behind the IsSSH...Valid properties.
 */
using System.Security;
using Net.Tortevik.DorneDex.Tools;
using DorneDex.App.Context.Model.Connection.Ext;
using DorneDex.App.Context.Model.Network;

namespace DorneDex.App.Context.Model.Connection.SSH.Ext
{
    public static class SSHTunnelSettingsExt
    {
        /// <summary>
        /// Copies every setting. The two SecureString values are duplicated with Copy, so source
        /// and destination do not share one instance, and a null stays null.
        /// </summary>
        public static void CopyTo(this ISSHTunnelSettings source, ISSHTunnelSettings destination)
        {
            destination.UseSSH = source.UseSSH;
            destination.SSHHostName = source.SSHHostName;
            destination.SSHPort = source.SSHPort;
            destination.SSHMappedPort = source.SSHMappedPort;
            destination.SSHUserName = source.SSHUserName;
            destination.SSHAuthenticationMethod = source.SSHAuthenticationMethod;
            destination.SSHPassword = source.SSHPassword?.Copy();
            destination.SSHPrivateKey = source.SSHPrivateKey?.Copy();
        }

        internal static bool EvaluateIsSSHValid(this ISSHTunnelSettings settings)
        {
            // When UseSSH is false the settings count as valid whatever else they hold. Otherwise
            // the host name, user name and private key must each pass; the password is not part of
            // this check.
            return !settings.UseSSH || (settings.IsSSHHostNameValid && settings.IsSSHUserNameValid && settings.IsSSHPrivateKeyValid);
        }

        internal static bool EvaluateIsSSHPrivateKeyValue(this ISSHTunnelSettings settings)
        {
            // A private key is required only for public-key authentication; any other method
            // passes.
            if (settings.SSHAuthenticationMethod.Value == AuthenticationMethod.PublicKey)
            {
                return !settings.SSHPrivateKey.IsNullOrEmpty();
            }
            return true;
        }

        internal static bool EvaluateIsSSHHostNameValid(this ISSHTunnelSettings settings)
        {
            // ValidateHostName returns null or empty for a valid name, so that result means true
            // here.
            return string.IsNullOrEmpty(ConnectionExt.ValidateHostName(settings.SSHHostName));
        }

        internal static bool EvaluateIsSSHUserNameValid(this ISSHTunnelSettings settings)
        {
            return !string.IsNullOrWhiteSpace(settings.SSHUserName);
        }
    }
}
