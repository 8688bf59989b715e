/*
 * Reads SQL Server credentials stored as two XML strings: connection data rooted at
 * DatabaseConnectionInfo and job credentials rooted at JobCredentials. Extract decides whether
 * integrated security is in use and takes the domain and user from the matching document.
 * GenerateName turns the same pair into a display name; the static overloads are shared with the
 * remote variant. Malformed XML throws from LoadXml.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace Net.Tortevik.DorneDex.Log.ClientContent.Credentials
{
    [DataContract]
    public class LocalSqlJobCredentialsInfo : JobCredentialsShortInfo
    {
        /// <summary>
        /// Returned when the connection XML has no Server attribute; the instance GenerateName
        /// shows it as the alias below.
        /// </summary>
        public const string DefaultServerName = ".";
        public const string DefaltServerAlias = "(default)";


        /// <summary>
        /// Empty connection data counts as integrated security with blank names. Under integrated
        /// security the domain and user come from the job-credentials XML, or stay blank if that
        /// XML is empty; otherwise the domain is blank and the user comes from the connection XML.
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
                // The connection document is no longer needed, so the variable is reused for the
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
                userName = document.SelectSingleNode("/DatabaseConnectionInfo/@UserName")?.Value
                      ?? string.Empty;
            }
        }


        /// <summary>
        /// Both a missing IntegratedSecurity attribute and text that bool.TryParse rejects count as
        /// true; "False" in any letter case gives false, while "0" or "no" give true.
        /// </summary>
        public static bool EvaluateIntegratedSecurity(XmlDocument document)
        {
            const string integratedSecurityXPath = "/DatabaseConnectionInfo/@IntegratedSecurity";
            var integratedSecurityNode = document.SelectSingleNode(integratedSecurityXPath);
            if (integratedSecurityNode == null)
                return true;

            if (!bool.TryParse(integratedSecurityNode.InnerText, out var isIntegratedSecurity))
                isIntegratedSecurity = true;

            return isIntegratedSecurity;
        }

        /// <summary>
        /// Throws only when both strings are empty. The result is trimmed, and a bare "." becomes
        /// "(default)". A credentials node without a UserName attribute leaves the result null, and
        /// ?. passes that null through.
        /// </summary>
        public override string GenerateName()
        {
            var serializedJobCredentials = JobCredentials;
            string serializedConnection = SqlConnection;

            if (string.IsNullOrEmpty(serializedJobCredentials) && string.IsNullOrEmpty(serializedConnection))
                throw new InvalidOperationException("JobCredentials and SqlConnection can't be empty");

            var result = GenerateName(serializedJobCredentials, serializedConnection)?.Trim();
            if (DefaultServerName.Equals(result))
                result = DefaltServerAlias;

            return result;
        }

        /// <summary>
        /// The job-credentials root is chosen by name, while the connection side takes the
        /// document's LastChild, so the connection's root element has to be its final top-level
        /// node.
        /// </summary>
        public static string GenerateName(string jobCredentials, string sqlConnection)
        { 
            XmlDocument jobCredentialsDocument = LoadXmlDocument(jobCredentials);
            XmlDocument sqlConnectionDocument = LoadXmlDocument(sqlConnection);

            return GenerateName(jobCredentialsDocument?.SelectSingleNode("/JobCredentials"),
                sqlConnectionDocument?.LastChild);
        }

        /// <summary>
        /// Returns null for null or empty text, which the caller turns into a null node.
        /// </summary>
        private static XmlDocument LoadXmlDocument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            var document = new XmlDocument();
            document.LoadXml(value);
            return document;
        }

        /// <summary>
        /// A connection node wins over credentials: its Server attribute or "." is returned.
        /// Otherwise the credentials give "dom\sa" for Domain="dom" and UserName="sa", or just "sa"
        /// when the domain is empty. With neither node the result is empty.
        /// </summary>
        public static string GenerateName(XmlNode jobCredentialsNode, XmlNode sqlConnectionNode)
        {
            if (sqlConnectionNode != null)
                return sqlConnectionNode.SelectSingleNode("@Server")?.InnerText ?? DefaultServerName;

            if (jobCredentialsNode != null)
            {
                var domain = jobCredentialsNode.SelectSingleNode("@Domain")?.InnerText;
                var userName = jobCredentialsNode.SelectSingleNode("@UserName")?.InnerText;
                return string.IsNullOrEmpty(domain) ? userName : domain + @"\" + userName;
            }

            return string.Empty;
        }
    }
}
