/*
 * Builds the paths of the temporary restore folders under a base folder without creating them.
 */
using System;
using System.IO;
using Net.Tortevik.DorneDex.Tools.Files;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers
{
    public static class RestoreJobKeepFilesHelper
    {
        public static string GetCommonTempPath(string tempFolder)
        {
            // The N format gives 32 hex digits without hyphens, so each call yields a new name.
            return Path.Combine(tempFolder, Guid.NewGuid().ToString("N"));
        }

        public static string GetKeepedFilesPath(string tempFolder)
        {
            return Path.Combine(tempFolder, "KeepedFiles");
        }

        public static string GetTempPathForJob(string tempFolder, Guid jobOid)
        {
            return Path.Combine(GetKeepedFilesPath(tempFolder), jobOid.ToString());
        }

        public static string GetTempPathForDatabase(string tempFolder, string databaseName)
        {
            return Path.Combine(tempFolder, databaseName.CorrectFileName());
        }

        public static string GetTempPathForRestorePoint(string tempFolder, DateTime dateTime)
        {
            // The default string form of the timestamp depends on the current culture, so the
            // folder name can differ between cultures.
            return Path.Combine(tempFolder, dateTime.ToString().CorrectFileName());
        }
    }
}
