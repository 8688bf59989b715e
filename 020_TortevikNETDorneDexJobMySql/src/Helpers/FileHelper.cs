/*
 * Builds a backup script path as dbName + fileSuffix + ".sql" inside the common backup folder. For
 * example, shop and _full give shop_full.sql there.
 */
using System.IO;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers
{
    public static class FileHelper
    {
        public static string GetFileNameForBackup(string dbName, string fileSuffix)
        {
            string fileName = dbName + fileSuffix + ".sql";

            string fileFullName = Path.Combine(WorkingFolders
                .GetCommonBackupFolder(null), fileName);

            return fileFullName;
        }
    }
}
