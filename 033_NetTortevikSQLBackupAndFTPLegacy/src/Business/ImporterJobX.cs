/*
 * Imports one legacy job file into the desktop channel: it parses the file, converts the
 * credentials, job, schedule and each destination, saves the new job, and can then remove the old
 * schedule. Every step goes through TryExecution, which reports progress and lets WarningImport
 * subscribers decide whether a failing step stops the import, is ignored or is retried. Import
 * ends by raising EndImport with either success and the saved job id, or the failure message.
 * Subscribe to the events before calling Import, because warnings are raised on the calling thread
 * while the import runs.
 */
using System;
using System.Linq;
using NLog;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using PRINORA.Channel.Contract.Tools;
using Net.Tortevik.PRINORA.Context.Legacy;
using Net.Tortevik.SQLBackupAndFTP.Legacy.Business.Ext;
using Net.Tortevik.SQLBackupAndFTP.Legacy.Events;

namespace Net.Tortevik.SQLBackupAndFTP.Legacy.Business
{
    public class ImporterJobX
    {
        private IDesktopChannel DesktopChannel { get; }

        public string PathOfFile { get; }

        /// <summary>
        /// Asks NLog for the logger on every access, so each method copies it into a local once.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public string ProgrammDataPath { get; set; }

        public ImporterJobX(IDesktopChannel desktopChannel, string pathOfFile, string programmDataPath)
        {
            DesktopChannel = desktopChannel;
            PathOfFile = pathOfFile;
            ProgrammDataPath = programmDataPath;
        }

        // Import progress, only progress, no business logic
        public event EventHandler<ProgressImportRoutedEventArgs> ProgressImport;

        private void RaiseProgressImport(ProgressImportRoutedEventArgs e)
        {
            ProgressImport?.Invoke(this, e);
        }

        private void OnProgressImport(double percentOfProgress, ImportStatus status)
        {
            RaiseProgressImport(new ProgressImportRoutedEventArgs(percentOfProgress, status));
        }

        // End import
        public event EventHandler<EndImportRoutedEventArgs> EndImport;

        private void RaiseEndImport(EndImportRoutedEventArgs e)
        {
            EndImport?.Invoke(this, e);
        }

        private void OnEndImport(bool isSuccess, string errorMessage, int? jobId)
        {
            RaiseEndImport(new EndImportRoutedEventArgs(isSuccess, errorMessage, jobId));
        }

        // Warning raise if proceses not working correctly
        public event EventHandler<WarningImportEventArgs> WarningImport;

        private void RaiseWarningImport(WarningImportEventArgs e)
        {
            WarningImport?.Invoke(this, e);
        }

        /// <summary>
        /// Raises progress before running the action, then catches its failures. The WarningImport
        /// handler sets Action on the event args: Stop rethrows to the caller, Ignore returns the
        /// exception, and any other value runs the action again. A null result means the action
        /// finally succeeded.
        /// </summary>
        private Exception TryExecution(bool isCritical, ImportStatus importStatus, int percentOfProgress, object detail,
                                       Action action)
        {
            OnProgressImport(percentOfProgress, importStatus);
            Exception warningException = null;
            while (true)
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    var e = new WarningImportEventArgs(isCritical, importStatus, detail, exception);
                    RaiseWarningImport(e);
                    if (e.Action == ActionIfWarning.Stop)
                    {
                        throw;
                    }
                    if (e.Action == ActionIfWarning.Ignore)
                    {
                        warningException = exception;
                        break;
                    }
                    // A retry raises a fresh warning if the action fails again, so this loop only
                    // ends when the action succeeds or a handler picks Stop or Ignore.
                    continue;
                }
                break;
            }
            return warningException;
        }

        /// <summary>
        /// Failures of the folder copy are only logged and never reach the caller.
        /// </summary>
        public static void SaveDestinationAndSheduleFile(string programmDataPath)
        {
            var log = Log;
            log.Debug("{0}. {1}", nameof(SaveDestinationAndSheduleFile), programmDataPath);
            try
            {
                PathHelper.CopyOldPrinoraFolder(programmDataPath);
            }
            catch (Exception exception)
            {
                log.Error(exception, nameof(SaveDestinationAndSheduleFile));
            }
        }

        /// <summary>
        /// Returns only the file paths of the scheduled jobs, not their names.
        /// </summary>
        public static string[] GetAllScheduleJob()
        {
            return ImportHelper.GetAllScheduleJobNameAndPath().Select(pair => pair.Value).ToArray();
        }

        public void Import(bool unscheduleAndDeleteJob = true)
        {
            // Set only by a successful SaveJob, so EndImport reports null when the import fails
            // before saving.
            int? jobId = null;
            var log = Log;
            log.Debug("{0}. Start import", nameof(Import));
            try
            {
                OldPrinoraType.JobInfo oldJobInfo = null;
                CredentialsInfo credentialsInfo = null;
                JobInfo jobInfo = null;
                ScheduleInfo scheduleInfo = null;
                var pairsDestination = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<BaseJobDestintionInfo, DestinationType>>();
                // Parsing is critical: an ignored failure is rethrown, because every later step
                // reads oldJobInfo.
                var warningException = TryExecution(true, ImportStatus.ParseFile, 0, null, () => { oldJobInfo = ImportHelper.ParseFile(PathOfFile); });
                if (warningException != null)
                {
                    throw warningException;
                }
                // These steps drop the returned exception, so an ignored failure leaves the
                // variable null and the import goes on to save with it.
                TryExecution(false, ImportStatus.CredentialsInfo, 30, null, () => { credentialsInfo = oldJobInfo.SqlServer.ToCredentialsInfo(); });
                TryExecution(false, ImportStatus.JobInfo, 35, null, () => { jobInfo = oldJobInfo.ToJobInfo(); });
                TryExecution(false, ImportStatus.ScheduleInfo, 40, null, () => { scheduleInfo = oldJobInfo.Run.ToScheduleInfo(); });
                var oldDestinations = oldJobInfo.Destinations;
                // A null destination list counts as zero, which skips the loop and so never
                // divides by zero below.
                var countDestinations = oldDestinations?.Count ?? 0;
                for (var i = 0; i < countDestinations; i++)
                {
                    var destination = oldDestinations[i];
                    // This conversion runs outside TryExecution, so a failure here goes straight
                    // to the outer catch and ends the import unsuccessfully.
                    var destinationType = destination.ToPrinoraDestinationType();
                    // Integer division spreads progress over 40 to 80: with 3 destinations 40/3 is
                    // 13, giving 40, 53 and 66. An ignored failure leaves that destination out of
                    // the saved job.
                    TryExecution(false, ImportStatus.BaseJobDestintionInfo, 40 + 40/countDestinations*i, destinationType, () => pairsDestination.Add(new System.Collections.Generic.KeyValuePair<BaseJobDestintionInfo, DestinationType>(destination.ToPrinoraDestination(DesktopChannel, oldJobInfo.JobID.ToString(), oldJobInfo.Run.OldDiffLogKeepMonths, oldJobInfo.Run.OldDiffLogKeepDays), destinationType)));
                }
                // Saving is critical: an ignored failure is rethrown here, so the schedule is not
                // deleted without a saved job.
                warningException = TryExecution(true, ImportStatus.SaveJob, 80, null, () => jobId = ImportHelper.SaveJob(DesktopChannel, System.IO.Path.GetFileName(PathOfFile), credentialsInfo, jobInfo, scheduleInfo, pairsDestination.ToArray(), oldJobInfo.TempFolder));
                if (warningException != null)
                {
                    throw warningException;
                }
                if (unscheduleAndDeleteJob)
                {
                    TryExecution(false, ImportStatus.DeleteTask, 90, null, () =>
                    {
                        var schedules = ImportHelper.GetAllScheduleJobNameAndPath();
                        // When no schedule matches the path, FirstOrDefault yields the default
                        // pair, whose key is empty.
                        var pairNameAndPath = schedules.FirstOrDefault(pair => pair.Value.Equals(PathOfFile));
                        // Without a matching task, the stored schedule data is cleared by the old
                        // job id instead.
                        if (string.IsNullOrEmpty(pairNameAndPath.Key))
                        {
                            PathHelper.ClearScheduleInfo(oldJobInfo.JobID.ToString());
                        }
                        else
                        {
                            ImportHelper.DeleteTask(pairNameAndPath.Key);
                        }
                    });
                }
                // Reached only when no step was stopped and SaveJob did not fail.
                OnProgressImport(100, ImportStatus.SaveJob);
                log.Debug("{0}. End import", nameof(Import));
                OnEndImport(true, string.Empty, jobId);
            }
            catch (Exception exception)
            {
                // Also catches a step stopped by a WarningImport handler, so the import ends by
                // raising EndImport instead of throwing.
                log.Error(exception, nameof(Import));
                OnEndImport(false, exception.Message, jobId);
            }
        }
    }
}
