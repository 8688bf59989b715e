/*
 * Gives the base cleanup handler its backup file patterns, taken from
 * LocalPostgreSqlServerFeatures.
 */
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Tortevik.SqlServerMeta.ServerFeature;

namespace DorneDex.Job.PostgreSql.Impl
{
    /// <summary>Чистильщик резервных копий на локальной машине.</summary>
    public class LocalPostgreSqlCleanupHandler : CleanupHandler3
    {
        /// <summary>
        /// A new features object is built every time the property is read.
        /// </summary>
        public override IEnumerable<string> BackupExtensionPatterns => new LocalPostgreSqlServerFeatures().GetBackupFileExtensionPatterns();
    }
}
