/*
 * Gives the inherited cleanup logic its backup file extension patterns, which it takes unchanged
 * from SqlServerHelper.
 */
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Tortevik.NET.DorneDex.Job.Sql.Business;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup
{
    public class SqlCleanupHandler : CleanupHandler3
    {
        public override IEnumerable<string> BackupExtensionPatterns => SqlServerHelper.GetBackupExtensionPatterns();
    }
}
