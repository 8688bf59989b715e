/*
 * Supplies the cleanup base class with backup file extension patterns, taken from a new
 * PhpMyAdminServerFeatures object on each read.
 */
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Tortevik.SqlServerMeta.ServerFeature;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl
{
    public class PhpMyAdminCleanupHandler : CleanupHandler3
    {
        public override IEnumerable<string> BackupExtensionPatterns
        {
            get { return new PhpMyAdminServerFeatures().GetBackupFileExtensionPatterns(); }
        }

    }
}
