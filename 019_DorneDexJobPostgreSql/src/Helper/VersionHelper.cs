/*
 * Turns a PostgreSQL integer version number into a Version by splitting it as major×10000 +
 * minor×100 + revision. For example, 90605 gives 9.6.5 and 110002 gives 11.0.2. For null, empty,
 * non-numeric or negative input it logs an error and returns null instead of throwing.
 */
using System;
using Net.Tortevik.DorneDex.Job.Annotations;
using NLog;

namespace DorneDex.Job.PostgreSql.Helper
{
    public static class VersionHelper
    {
        #region [Private] properties

        private static Logger Log
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }

        #endregion

        #region methods

        public static Version CalcPgVersion([CanBeNull] string versionNumber)
        {
            Log.Debug($"{nameof(CalcPgVersion)}. VerstionNumber: \"{versionNumber}\"");
            Version version;
            try
            {
                if (!string.IsNullOrEmpty(versionNumber) && long.TryParse(versionNumber, out long verNum))
                {
                    long major = verNum / 10000;
                    long minor = (verNum - major * 10000) / 100;
                    long revision = verNum - major * 10000 - minor * 100;
                    // Only negative input fails this check: with division truncating toward zero,
                    // -5 gives 0, 0 and -5.
                    if (major >= 0 && minor >= 0 && revision >= 0)
                        version = new Version((int)major, (int)minor, (int)revision);
                    else
                        throw new InvalidOperationException(
                            $"Version number must be great or eq zero." +
                            $" Actual value: \"{major}.{minor}.{revision}\"");
                }
                else
                    throw new InvalidOperationException($"Version must an Int64 value. Actual value: \"{versionNumber}\".");
            }
            catch (Exception e)
            {
                Log.Error(e, $"{nameof(CalcPgVersion)}");
                version = null;
            }

            Log.Debug($"{nameof(CalcPgVersion)}. Return: \"{version}\"");

            return version;
        }

        #endregion
    }
}
