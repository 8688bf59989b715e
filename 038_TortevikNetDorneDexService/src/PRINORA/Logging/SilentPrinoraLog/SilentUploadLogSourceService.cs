/*
 * Start schedules the job only when the stored Prinora log state is marked active; otherwise it
 * just logs a debug line. The first run is timed to fall one interval after the last recorded
 * upload. Later runs repeat at the stored interval, which is never allowed below five minutes.
 * Each run uploads every session folder, deletes all of them afterwards even if an upload throws,
 * and stamps the upload time only after the uploads succeed.
 */
using System;
using System.Linq;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.Net.DorneDex.Service.State.States.Business;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog
{
    /// <summary>
    /// Scheduled job that collects the silent log files and uploads them to the server, then
    /// records the upload time in PrinoraLogState.
    /// </summary>
    public class SilentUploadLogSourceService : BaseServiceSchedule
    {
        private const int DefaultDellayAfterStartService = 60;                                  // 1 min
        /// <summary>
        /// Repeat interval in seconds (four hours), used when there is no state or no stored
        /// interval.
        /// </summary>
        private const int DefaultInterval = 14400;
        private const int MinimalInterval = 300;                                                // 5 min

        public SilentUploadLogSourceService(ServiceContext serviceContext)
            : base(serviceContext) { }

        protected override string ServiceName
        {
            get { return "SilentUploadLogSourceService"; }
        }

        private PrinoraLogState PrinoraLogState
        {
            get
            {
                return ServiceContext.ServiceStates.PrinoraLogStateManager.StateObject;
            }
        }

        #region BaseServiceSchedule

        protected override int RepeatInterval
        {
            get
            {
                var prinoraState = PrinoraLogState;
                // The stored value is clamped from below. For example, 60 becomes 300, 7200 stays
                // 7200, and a missing state gives 14400.
                var result = Math.Max(prinoraState?.IntervalSendLog ?? DefaultInterval, MinimalInterval);

                return result;
            }
        }

        protected override int DeleayAfterStart
        {
            get
            {
                // With no stored last upload date, the current time is used, so the delay comes
                // out as nearly the full interval.
                return GetDelay(PrinoraLogState, RepeatInterval, PrinoraLogState?.LastUploadLogDate ?? DateTime.UtcNow);
            }
        }

        public override void Action()
        {
            Log.Debug("{0}. Begin.", nameof(Action));
            try
            {
                // get dictionary: key - sessionFolderName, value - files in session.
                var filesInSesionFolders = ServiceContext.Loggers.PrinoraSilentLogger.GetFilesForUpload();
                // An empty result skips uploading and leaves the last upload date unchanged.
                if (filesInSesionFolders.Any())
                {
                    try
                    {
                        foreach (var filesInSesionFolder in filesInSesionFolders)
                        {
                            var sessionFolderName = filesInSesionFolder.Key;
                            var filesInSession = filesInSesionFolder.Value;

                            FileMovedHandler.UploadFilesToServer(ServiceContext, filesInSession, sessionFolderName);
                        }
                    }
                    finally
                    {
                        // This runs even when an upload throws, so session folders are removed
                        // before the exception reaches the outer catch. In that case the upload
                        // date is not updated.
                        foreach (var filesInSesionFolder in filesInSesionFolders)
                        {
                            FileMovedHandler.DeleteUploadSessionFolder(filesInSesionFolder.Key);
                        }
                    }

                    ServiceContext.ServiceStates.PrinoraLogStateManager.EditState(state =>
                    {
                        // EditState may pass null when no state exists yet; a new state is created
                        // so the date can still be recorded.
                        if (state == null)
                        {
                            state = new PrinoraLogState();
                        }

                        state.LastUploadLogDate = DateTime.UtcNow;

                        return state;
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(Action));
            }
            Log.Debug("{0}. Return.", nameof(Action));
        }

        public override void Start()
        {
            if (PrinoraLogState?.Active == true)
            {
                base.Start();
            }
            else
            {
                Log.Debug("{0}. {1} is not active", nameof(Start), ServiceName);
            }
        }

        private int GetDelay(PrinoraLogState prinoraLogState, int refreshInterval, DateTime lastSentDate)
        {
            int result;
            if (prinoraLogState == null)
            {
                result = 0;
            }
            else
            {
                // Example with an interval of 14400. A last upload 3600 s ago gives a delay of
                // 10800 s. A last upload 5 hours ago gives a negative value, so 60 s is used. A
                // null state gives 0.
                var delay = refreshInterval - (DateTime.UtcNow - lastSentDate).TotalSeconds;
                if (delay > 0)
                {
                    result = (int)delay;
                }
                else
                {
                    result = DefaultDellayAfterStartService;
                }
            }

            return result;
        }

        private static Logger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }
        #endregion

    }
}
