/*
 * Finds whether a job's Google Drive destination needs reauthorization, using the local SQLite
 * data. LoadForJob joins JobDestinations to Destination for the job and keeps only Google Drive
 * rows. It passes each row's AccessInfo XML to CreateForGoogleDrive and stops at the first row
 * that yields an error ElementInfo. A null result means no row was flagged. The caller supplies
 * the connection; this class neither opens nor disposes it.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Net.Tortevik.DorneDex.Context.Context.Data.Ext
{
    internal class ElementInfoFactory
    {
        public ElementInfoFactory(DbConnection dbConnection) => DbConnection = dbConnection;

        public DbConnection DbConnection { get; }

        public ElementInfo LoadForJob(JobId jobId)
        {
            ElementInfo result = null;
            using (var dbCommand = DbConnection.CreateCommand())
            {
                dbCommand.CommandText =
@"select q2.[AccessInfo]
from [JobDestinations] q1
    inner join [Destination] q2 on q1.[DestinationId] = q2.[DestinationId]
where q1.[JobId] = @JobId
    and q2.[DestinationType] = @DestinationType";
                dbCommand.Parameters.Add(
                    new SQLiteParameter("@JobId", System.Data.DbType.Int32)
                    {
                        Value = jobId.LocalId,
                    });
                dbCommand.Parameters.Add(
                    new SQLiteParameter("@DestinationType", System.Data.DbType.Int32)
                    {
                        Value = (int)DestinationType.GoogleDrive,
                    });
                using (var reader = dbCommand.ExecuteReader())
                {
                    // The ordinal is looked up once, before the loop, and then reused for every
                    // row.
                    var ordAccessInfo = reader.GetOrdinal("AccessInfo");
                    while (reader.Read())
                    {
                        // A NULL column becomes a null string, and CreateForGoogleDrive returns
                        // null for it, so the loop moves on to the next row.
                        var accessInfo = reader.IsDBNull(ordAccessInfo) ? null : reader.GetString(ordAccessInfo);
                        result = CreateForGoogleDrive(accessInfo);
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when nothing needs reporting: empty access info, no TokenInfo element, or a
        /// Version that is missing, not numeric, or at least 3. Malformed XML makes XDocument.Parse
        /// throw, and the exception leaves LoadForJob.
        /// </summary>
        private static ElementInfo CreateForGoogleDrive(string accessInfo)
        {
            if (string.IsNullOrWhiteSpace(accessInfo))
            {
                return null;
            }
            var tokenInfoEl = XDocument.Parse(accessInfo).XPathSelectElement("/DriveAccessInfo/TokenInfo");
            if (tokenInfoEl == null)
            {
                return null;
            }
            var versionStr = tokenInfoEl.Attribute("Version")?.Value;
            if (string.IsNullOrEmpty(versionStr))
            {
                return null;
            }
            if (!int.TryParse(versionStr, out var version))
            {
                return null;
            }
            // Version "2" gives an error asking for reauthorization. Version "3" or "5" returns
            // null. A missing or non-numeric version returned null above, which differs from
            // DestinationValidator's XML check.
            const int threshold = 3;
            if (version >= threshold)
            {
                return null;
            }
            return new ElementInfo
            {
                Status = ElementStatus.Error,
                Message = Strings.Dst_GoogleDriveReauthorizeToNewTokenType,
            };
        }
    }
}
