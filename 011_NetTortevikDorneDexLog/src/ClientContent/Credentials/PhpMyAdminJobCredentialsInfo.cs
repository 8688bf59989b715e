/*
 * Reads phpMyAdmin connection XML rooted at PhpMyAdminConnectionInfo. Extract returns the Login
 * attribute as the user name, and GenerateName returns the MyAdminEndPoint attribute as the
 * display name. A missing attribute gives an empty string. Empty input yields empty text from
 * Extract but the input itself, possibly null, from GenerateName.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace Net.Tortevik.DorneDex.Log.ClientContent.Credentials
{
    [DataContract]
    public class PhpMyAdminJobCredentialsInfo :  JobCredentialsShortInfo
    {
        /// <summary>
        /// Empty or null connection data gives an empty user name without parsing.
        /// </summary>
        public static void Extract(string connectionData, out string userName)
        {
            if (string.IsNullOrEmpty(connectionData))
            {
                userName = string.Empty;
                return;
            }
            var document = new XmlDocument();
            document.LoadXml(connectionData);
            userName = document.SelectSingleNode("/PhpMyAdminConnectionInfo/@Login")?.Value
                       ?? string.Empty;
        }

        /// <summary>
        /// Malformed XML throws from LoadXml instead of returning empty.
        /// </summary>
        public override string GenerateName()
        {
            var serializedConnection = SqlConnection;
            if (string.IsNullOrEmpty(serializedConnection))
                return serializedConnection;
            var document = new XmlDocument();
            document.LoadXml(serializedConnection);
            var result = document.SelectSingleNode("/PhpMyAdminConnectionInfo/@MyAdminEndPoint")?.Value ?? string.Empty;
            return result;
        }
    }
}
