/*
 * Reads MySQL connection XML whose root is MySqlConnectionInfo. Extract pulls out the user name,
 * and GenerateName builds a display name from the host and optional port. Both methods parse with
 * XmlDocument.LoadXml, so malformed text throws an XmlException instead of returning a blank.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace Net.Tortevik.DorneDex.Log.ClientContent.Credentials
{
    [DataContract]
    public class LocalMySqlJobCredentialsInfo : JobCredentialsShortInfo
    {
        /// <summary>
        /// Null or empty input and a missing UserName attribute both give an empty user name, never
        /// null.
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
            userName = document.SelectSingleNode("/MySqlConnectionInfo/@UserName")?.Value
                   ?? string.Empty;
        }

        /// <summary>
        /// With SqlServerHost="db1" and MySqlPort="3306" the result is "db1:3306"; without a port
        /// it is just "db1".
        /// </summary>
        public override string GenerateName()
        {
            var serializedData = SqlConnection;
            if (string.IsNullOrEmpty(serializedData))
                return serializedData;
                
            var document = new XmlDocument();
            document.LoadXml(serializedData);
            var host = document.SelectSingleNode("/MySqlConnectionInfo/@SqlServerHost")?.Value
                       ?? string.Empty;
            if (string.IsNullOrEmpty(host))
                return string.Empty;

            var portString = document.SelectSingleNode("/MySqlConnectionInfo/@MySqlPort")?.Value
                             ?? string.Empty;
            return string.IsNullOrEmpty(portString) ? host : host + ":" + portString;
        }
    }
}
