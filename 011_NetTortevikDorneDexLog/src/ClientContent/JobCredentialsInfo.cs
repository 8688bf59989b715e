/*
 * JobCredentialsInfo is a data contract that serializes the credentials and connection strings
 * from its base class, along with job ids, and derives a display name from them. The instance
 * GenerateName checks that both strings are non-empty and then calls the static string overload.
 * That overload parses both strings as XML and passes their root nodes to the node overload, which
 * builds the name.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    [DataContract]
    public class JobCredentialsInfo : JobCredentialsShortInfo
    {
        /// <summary>
        /// The new properties only forward to the base members, so both views share one value, and
        /// they add DataMember so the value is serialized.
        /// </summary>
        [DataMember]
        public new string JobCredentials { get => base.JobCredentials; set => base.JobCredentials = value; }

        [DataMember]
        public new string SqlConnection { get => base.SqlConnection; set => base.SqlConnection = value; }



        [DataMember]
        public int[] JobIds { get; set; }

        /// <summary>
        /// Generates job credentials name
        /// </summary>
        public override string GenerateName()
        {
            string jobCredentials = JobCredentials;
            string sqlConnection = SqlConnection;

            // Empty or null input fails early with InvalidOperationException instead of reaching
            // LoadXml.
            if (String.IsNullOrEmpty(jobCredentials) || String.IsNullOrEmpty(sqlConnection))
                throw new InvalidOperationException("JobCredentials or SqlConnection can't be empty.");

            return GenerateName(jobCredentials, sqlConnection);
        }

        public static string GenerateName(string jobCredentials, string sqlConnection)
        {
            //Parse here just in case data on server is incorrect
            XmlDocument jobCredentialsXml = new XmlDocument();
            // A null resolver stops external DTDs or entities from being fetched while parsing.
            jobCredentialsXml.XmlResolver = null;
            jobCredentialsXml.LoadXml(jobCredentials);

            XmlDocument sqlConnectionXml = new XmlDocument();
            sqlConnectionXml.XmlResolver = null;
            sqlConnectionXml.LoadXml(sqlConnection);

            return GenerateName(jobCredentialsXml.SelectSingleNode("/JobCredentials"), sqlConnectionXml.SelectSingleNode("/DatabaseConnectionInfo"));
        }

        public static string GenerateName(XmlNode jobCredentialsNode, XmlNode sqlConnectionNode)
        {
            string name;
            // A missing root element in either document gives an empty name rather than an
            // exception.
            if (jobCredentialsNode == null || sqlConnectionNode == null)
            {
                name = String.Empty;
            }
            else
            {
                // For example, DatabaseConnectionInfo Server="db1" gives "db1", and no Server
                // attribute gives ".".
                string server = sqlConnectionNode.SelectSingleNode("@Server")?.InnerText ?? ".";

                name = server;
            }

            return name;
        }

        /// <summary>
        /// Without DataMember, ProcessId is not serialized under the data contract.
        /// </summary>
        public int? ProcessId { get; set; }
      
    }
}
