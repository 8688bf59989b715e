/*
 * Takes every MS SQL database operation from its base class unchanged, except backup file
 * verification, which always throws.
 */
using System;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Operations
{
    public class RemouteDataabaseOperations: BaseMsSqlDatabaseOperation
    {
        public RemouteDataabaseOperations( IDatabaseConnectionInfo databaseConnectionInfo ) : base( databaseConnectionInfo )
        {
        }

        public override void VerifyBackupFile( string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions backupOptions, CancellationToken cancellationToken )
        {
            // The out lists are never assigned because the method throws before returning, so
            // callers must not read them after calling this.
            throw new InvalidOperationException("Not supported.");
        }
    }
}
