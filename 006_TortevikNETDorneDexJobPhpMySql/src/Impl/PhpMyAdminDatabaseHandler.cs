/*
 * Supplies the database handler for PhpMyAdmin jobs. It sets the backup output extension to .sql
 * and takes the accepted backup extensions from PhpMyAdminServerFeatures, leaving everything else
 * to BaseDatabaseHandler.
 */
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.SqlServerMeta.ServerFeature;
using System.Collections.Generic;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl
{
    public class PhpMyAdminDatabaseHandler : BaseDatabaseHandler
    {
        public PhpMyAdminDatabaseHandler(IJob job) : base(job)
        {
        }

        protected override string GetOutputFileExt()
        {
            return ".sql";
        }

        public override IEnumerable<string> GetBackupExtensions()
        {
            // A new features object is built on each call, so the list is never cached here.
            return new PhpMyAdminServerFeatures().GetBackupFileExtensions();
        }
    }
}
