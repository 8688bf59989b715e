/*
 * Pulls the user name out of Amazon RDS connection XML and builds a display name for these
 * credentials by passing JobCredentials and SqlConnection to
 * LocalSqlJobCredentialsInfo.GenerateName.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace Net.Tortevik.DorneDex.Log.ClientContent.Credentials
{
    [DataContract]
    public class AmazonRdsSqlJobCredentialsInfo : JobCredentialsShortInfo
    {
        public static void Extract(string connectionData, out string userName)
        {
            if (string.IsNullOrEmpty(connectionData))
            {
                userName = string.Empty;
                return;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(connectionData);

            var userNameAttr = xmlDoc.SelectSingleNode("/AmazonRdsDatabaseConnectionInfo/@UserName");

            // A different root element or a missing UserName attribute leaves the node null, which
            // gives an empty user name.
            userName = userNameAttr?.Value ?? string.Empty;
        }

        public override string GenerateName()
        {
            var connectionString = this.JobCredentials;
            var serverName = this.SqlConnection;

            // Throws only when both values are empty; either one alone is enough to be passed on.
            if (string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(serverName))
                throw new System.InvalidOperationException("JobCredentials and SqlConnection can't be empty");

            return LocalSqlJobCredentialsInfo.GenerateName(connectionString, serverName);
        }

    }
}
