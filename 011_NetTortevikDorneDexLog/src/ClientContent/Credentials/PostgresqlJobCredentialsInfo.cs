/*
 * Reads the login and the server address from PostgreSQL connection XML whose root element is
 * PostgreSqlConnectionInfo; unlike the SQL Server credential types, it parses SqlConnection itself
 * to build the name.
 */
using System.Xml;

namespace Net.Tortevik.DorneDex.Log.ClientContent.Credentials
{
    public class PostgresqlJobCredentialsInfo : JobCredentialsShortInfo
    {
        private const string XmlRootNodeName = "PostgreSqlConnectionInfo"; 
        public static void Extract(string connectionData, out string userName)
        {
            if (string.IsNullOrEmpty(connectionData))
            {
                userName = string.Empty;
                return;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(connectionData);

            // The user name comes from the Login attribute, not from UserName.
            var userNameAttr = xmlDoc.SelectSingleNode($"/{XmlRootNodeName}/@Login");

            userName = userNameAttr?.Value ?? string.Empty;
        }

        public override string GenerateName()
        {
            var connectionString = SqlConnection;

            // A null or empty SqlConnection is returned unchanged, so the result may be null.
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(connectionString);

            var serverName = xmlDoc.SelectSingleNode($"/{XmlRootNodeName}/@Server")?.Value ?? string.Empty;
            // Without a Server attribute the name is empty, even if a Port is present.
            if (string.IsNullOrEmpty(serverName))
                return string.Empty;

            var port = xmlDoc.SelectSingleNode($"/{XmlRootNodeName}/@Port")?.Value ?? string.Empty;

            // Example: Server "db1" with Port "5432" gives "db1:5432"; with no Port the result is
            // just "db1".
            return string.IsNullOrEmpty(port) ? serverName : $"{serverName}:{port}";
        }
    }
}
