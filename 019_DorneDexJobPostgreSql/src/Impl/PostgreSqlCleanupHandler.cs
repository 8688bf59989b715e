namespace DorneDex.Job.PostgreSql.Impl
{
    using System.Collections.Generic;
    using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
    using Tortevik.SqlServerMeta.ServerFeature;

    /// <summary>
    /// Defines an object that does cleanup operations (<see cref="ICleanupHandler" />).
    /// </summary>
    public class PostgreSqlCleanupHandler : CleanupHandler3
    {
        /// <summary>
        /// Extensions that may belong to the backup file.
        /// </summary>
        public override IEnumerable<string> BackupExtensionPatterns
        {
            get
            {
                // A new PostgreSqlServerFeatures is created on every read, so the patterns are
                // never cached here.
                return new PostgreSqlServerFeatures().GetBackupFileExtensionPatterns();
            }
        }
    }
}
