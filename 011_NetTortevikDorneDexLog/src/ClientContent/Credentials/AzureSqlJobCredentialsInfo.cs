/*
 * Reads the user name from Azure SQL connection XML and names these credentials the same way as
 * the Amazon RDS type, through LocalSqlJobCredentialsInfo.GenerateName.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace Net.Tortevik.DorneDex.Log.ClientContent.Credentials
{
    [DataContract]
    public class AzureSqlJobCredentialsInfo : JobCredentialsShortInfo
    {
        public static void Extract(string connectionData, out string userName)
        {
            // Null or empty input yields an empty user name without any XML parsing.
            if (string.IsNullOrEmpty(connectionData))
            {
                userName = string.Empty;
                return;
            }

            var xmlDoc = new XmlDocument();
            // Malformed XML makes LoadXml throw an XmlException, which is not caught here.
            xmlDoc.LoadXml(connectionData);

            // Only a UserName attribute on an AzureDatabaseConnectionInfo root matches.
            var userNameAttr = xmlDoc.SelectSingleNode("/AzureDatabaseConnectionInfo/@UserName");

            userName = userNameAttr?.Value ?? string.Empty;
        }

        public override string GenerateName()
        {
            var connectionString = this.JobCredentials;
            var serverName = this.SqlConnection;

            if (string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(serverName))
                throw new System.InvalidOperationException("JobCredentials and SqlConnection can't be empty");

            return LocalSqlJobCredentialsInfo.GenerateName(connectionString, serverName);
        }
    }
}
