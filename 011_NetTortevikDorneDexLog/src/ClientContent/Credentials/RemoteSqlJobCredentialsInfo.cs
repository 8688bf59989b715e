/*
 * Handles remote SQL Server credentials like the local variant, but reads connection XML rooted at
 * RemoteDatabaseConnectionInfo. Extract uses EvaluateIntegratedSecurity to pick the source of the
 * names: the job-credentials XML under integrated security, or the connection's UserName attribute
 * otherwise. GenerateName checks its inputs and then delegates to the static
 * LocalSqlJobCredentialsInfo.GenerateName. Because it skips the local instance method, it does not
 * trim the result and does not replace "." with "(default)".
 */
using System.Runtime.Serialization;
using System.Xml;

namespace Net.Tortevik.DorneDex.Log.ClientContent.Credentials
{
    [DataContract]
    public class RemoteSqlJobCredentialsInfo : JobCredentialsShortInfo
    {
        /// <summary>
        /// A missing attribute or text bool.TryParse cannot read counts as integrated security;
        /// only a parsable "false" in any letter case turns it off.
        /// </summary>
        public static bool EvaluateIntegratedSecurity(XmlDocument document)
        {
            const string integratedSecurityXPath = "/RemoteDatabaseConnectionInfo/@IntegratedSecurity";
            XmlNode integratedSecurityNode = document.SelectSingleNode(integratedSecurityXPath);
            if (integratedSecurityNode == null)
                return true;

            if (!bool.TryParse(integratedSecurityNode.InnerText, out var isIntegratedSecurity))
                isIntegratedSecurity = true;

            return isIntegratedSecurity;
        }

        /// <summary>
        /// Empty connection data returns integrated security with blank names before any parsing.
        /// Under integrated security, empty job-credentials data also leaves the names blank.
        /// </summary>
        public static void Extract(string connectionData, string jobCredentialsData, out bool isIntegratedSecurity, out string domainName, out string userName)
        {
            if (string.IsNullOrEmpty(connectionData))
            {
                isIntegratedSecurity = true;
                domainName = string.Empty;
                userName = string.Empty;
                return;
            }
            var document = new XmlDocument();
            document.LoadXml(connectionData);

            isIntegratedSecurity = EvaluateIntegratedSecurity(document);
            if (isIntegratedSecurity)
            {
                if (string.IsNullOrEmpty(jobCredentialsData))
                {
                    domainName = string.Empty;
                    userName = string.Empty;
                    return;
                }
                // The connection document has served its purpose, so the variable now holds the
                // credentials document.
                document = new XmlDocument();
                document.LoadXml(jobCredentialsData);

                domainName = document.SelectSingleNode("/JobCredentials/@Domain")?.Value
                             ?? string.Empty;
                userName = document.SelectSingleNode("/JobCredentials/@UserName")?.Value
                           ?? string.Empty;
            }
            else
            {
                domainName = string.Empty;
                userName = document.SelectSingleNode("/RemoteDatabaseConnectionInfo/@UserName")?.Value
                      ?? string.Empty;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException only when both strings are empty.
        /// </summary>
        public override string GenerateName()
        {
            var serializedJobCredentials = JobCredentials;
            string serializedConnection = SqlConnection;

            if (string.IsNullOrEmpty(serializedJobCredentials) && string.IsNullOrEmpty(serializedConnection))
                throw new System.InvalidOperationException("JobCredentials and SqlConnection can't be empty");

            // The connection node takes precedence, so with connection XML present the Server
            // attribute, or "." when it is absent, is the name.
            return LocalSqlJobCredentialsInfo.GenerateName(serializedJobCredentials, serializedConnection);
        }
    }
}
