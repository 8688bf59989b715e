/*
 * Checks a backup job against what a license allows. ValidObjectBackup fetches the current license
 * over a local trace channel and counts the distinct objects backed up within the licensed
 * interval against that license's limit. ValidateJobLic checks each destination type, encryption
 * and the run's backup type against a given license and feature table. A broken rule is reported
 * through the out exception and a false return.
 */
using System;
using System.Linq;
using NLog;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.DorneDex.Job.Lic.Ext;
using Net.Tortevik.DorneDex.Destination.Defs;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Tools.Wcf;

namespace Net.Tortevik.DorneDex.Job.Lic
    {
    internal static class JobLicenseHandler
        {
        private static Logger Logger
            {
            get { return LogManager.GetCurrentClassLogger(); }
            }

        /// <summary>
        /// Returns true when the objects in objectList, together with recently backed up objects of
        /// the same type, stay within the licensed count.
        /// </summary>
        public static Boolean ValidObjectBackup(BackupObjectType objectType, String[] objectList, out Exception exception)
            {
            Logger.Debug("{0}. SqlBackupType: \"{1}\"; ObjectList: \"{2}\"", "ValidObjectBackup", objectType, objectList);
            exception = null;
            try
                {
                var features = new ApplicationFeatures();
                var licenseInfo = LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.GetLicenseInfo(), true, 3, 1000);

                // The feature row is matched to the license type the service reports, and the
                // limit row is matched to the object type by integer value.
                var licensedObjectBackupType = features.ObjectBackup.Items.FirstOrDefault(record => record.LicenseType == licenseInfo.LicenseType);
                var objectTypeLimit = licensedObjectBackupType.ObjectTypeLimits.FirstOrDefault(record => (int) record.ObjectType == (int) objectType);

                // With no limit, or a limit without an interval, nothing is counted and the method
                // returns true.
                if (objectTypeLimit.Limit.HasValue)
                    {
                    if (objectTypeLimit.Interval != null)
                        {
                        var leftBound = DateTime.UtcNow.AddTicks(-objectTypeLimit.Interval.Value.Ticks);

                        // The counting window never starts before the last license change: a
                        // 30-day interval with a license changed 10 days ago counts only those 10
                        // days.
                        if (licenseInfo.LicenseChangeDate != null && leftBound < licenseInfo.LicenseChangeDate.Value)
                            leftBound = licenseInfo.LicenseChangeDate.Value;

                        var objectNamesCurrentlyBackuping = objectList;
                        var objectNamesHistory = LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.GetLastDbList(objectType, leftBound, DateTime.UtcNow), true, 3, 1000);
                        // Names are merged as a set, so an object in both lists counts once:
                        // current {A,B} and history {B,C} give 3, which exceeds a limit of 2.
                        var objectCount = objectNamesCurrentlyBackuping.Union(objectNamesHistory).Distinct().Count();
                        if (objectCount > objectTypeLimit.Limit)
                            {
                            exception =
                                new Exception(
                                    String.Format(Client.Resources.Data.Strings.Cli_MaxObjectError3, licenseInfo.LicenseType, objectTypeLimit.Limit,
                                                  objectType.ToString().ToLower()));
                            }
                        }
                    }
                }
            catch (Exception ex)
                {
                // Errors while fetching or counting are logged and rethrown, not turned into a
                // false result.
                Logger.Error(ex, "ValidObjectBackup");
                throw;
                }
            Logger.Debug("{0}. Return: \"{1}\"", "ValidObjectBackup", exception == null);
            return exception == null;
            }

        public static Boolean ValidateJobLic(this IJobInfo jobInfo, IJobRunInfo jobRunInfo, LicenseType licenseType, out Exception exception)
        {
            return ValidateJobLic(jobInfo, jobRunInfo, licenseType, new ApplicationFeatures(), out exception);
        }

        public static Boolean ValidateJobLic(this IJobInfo jobInfo, IJobRunInfo jobRunInfo, LicenseType licenseType, ApplicationFeatures applicationFeatures, out Exception exception)
            {
            exception = null;

            // An unknown destination type id throws rather than being treated as allowed.
            foreach (var jobDestinationData in jobInfo.Destinations)
                {
                var destinationFeatureRecord =
                    applicationFeatures.Destinations.Items.FirstOrDefault(
                        record => (short) record.DestinationType == jobDestinationData.Configuration.DestinationTypeId);

                if (destinationFeatureRecord == null)
                    {
                    throw new InvalidOperationException(
                        string.Format("Can't find a feature definition for the destination type {0}",
                                      jobDestinationData.Configuration.DestinationTypeId));
                    }

                // License types compare by enum order, so a license below the destination's
                // minimum is rejected.
                if (destinationFeatureRecord.MinLicenseType > licenseType)
                    {
                    var destinationName = Destinations.GetDestinationName((Int16)(destinationFeatureRecord.DestinationType));
                    exception =
                        new Exception(String.Format(Client.Resources.Data.Strings.Cli_DestForbidenForLicError2, destinationName,
                                                    licenseType));
                    }
                }


            // A missing compression section counts as encryption off.
            if ((jobInfo.CompressionInfo?.IsEncryptionEnabled ?? false) && licenseType < applicationFeatures.ObjectEncryption.MinLicenseType)
                exception =
                    new Exception(String.Format(Client.Resources.Data.Strings.Cli_EncrytForbiddenForLicError1,
                                                licenseType));
            var objectBackup =
                applicationFeatures.ObjectBackup.Items.FirstOrDefault(record => record.LicenseType == licenseType);

            // The run's backup type goes through its character code, and a code ToLic does not
            // recognise throws here.
            if (!objectBackup.ObjectBackupTypes.Contains(jobRunInfo.BackupType.ToChar().ToLic()))
                {
                exception =
                    new Exception(String.Format(Client.Resources.Data.Strings.Cli_BackupTypeForbiddenForLicError2, jobRunInfo.BackupType.Name,
                                                licenseType));
                }

            // The checks never stop early, so when several fail, the exception holds the message
            // of the last one.
            return exception == null;
            }
        }
    }
