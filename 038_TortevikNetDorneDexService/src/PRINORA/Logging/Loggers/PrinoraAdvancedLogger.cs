/*
 * Advanced logger that activates at Debug or Trace level, records the chosen level and log path in
 * a state object, and uploads logs for developers. Active picks the matching built-in
 * configuration text, merges it through the base class, then edits the log state. UploadLog writes
 * a summary of recent backups into the log folder and compresses and uploads that folder under a
 * new session id. It then sends a signed record carrying that id, the agent key and system
 * information through the account API.
 */
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Provider.Business;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools.DynamicLog;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.OS;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Properties;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Def;
using Tortevik.Net.DorneDex.Service.PRINORA.WebLog;
using Tortevik.Net.DorneDex.Service.State.States.Business;
using System;
using System.Data.SqlClient;
using System.IO;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers
{
    public class PrinoraAdvancedLogger : BaseJoiningNlog
    {
        private readonly ServiceContext _serviceContext;

        public override string PathOfConfguration => LogDefs.AdvancedLogConfigurationFullFileName;

        /// <summary>
        /// Prefers the path found during activation. When that is empty, it falls back to the path
        /// saved in state, then to an empty string.
        /// </summary>
        public override string PathLog => string.IsNullOrEmpty(base.PathLog) ? _serviceContext.ServiceStates.PrinoraLogStateManager.StateObject?.PathOfLog ?? string.Empty : base.PathLog;

        /// <summary>
        /// Reports Debug when no state object has been saved yet.
        /// </summary>
        public PrinoraAdvancedLogLevel PrinoraAdvancedLogLevel => _serviceContext.ServiceStates.PrinoraLogStateManager.StateObject?.PrinoraAdvancedLogLevel ?? PrinoraAdvancedLogLevel.Debug;

        public PrinoraAdvancedLogger(ServiceContext serviceContext) : base(serviceContext)
        {
            _serviceContext = serviceContext;
        }

        /// <summary>
        /// The configuration text matters only when the configuration file does not exist yet, and
        /// any level other than Debug selects the trace text. The state is edited after activation
        /// so that PathLog already holds the newly found file target, and a missing state object is
        /// created first.
        /// </summary>
        public void Active(PrinoraAdvancedLogLevel advancedLogLevel)
        {
            base.Active(advancedLogLevel == PrinoraAdvancedLogLevel.Debug ? Resources.NlogConfigurationDebug : Resources.NlogConfigurationTrace);

            _serviceContext.ServiceStates.PrinoraLogStateManager.EditState(state =>
            {
                state = state ?? new Tortevik.Net.DorneDex.Service.State.States.PrinoraLogState();
                state.PathOfLog = this.PathLog;
                state.PrinoraAdvancedLogLevel = advancedLogLevel;
                return state;
            });
        }

        public override void UploadLog()
        {
            SendLogToDeveloper();
        }

        /// <summary>
        /// Files are uploaded before the account call, so the session id sent names an archive that
        /// is already uploaded. The access token is the agent key signed with the OS signature, and
        /// an empty key is used when no identificator is passed in.
        /// </summary>
        public void SendLogToDeveloper()
        {
            String osSignature = OsUtils.GetOsSignature();
            Guid sessionGuid = UploadLogFiles();
            IProductProvider productProvider = ProductInfo.ProductProvider;
            IProductInfo productInfo = productProvider.ProductInfo;
            Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator.PrinoraAgentKeyHandler.PrinoraAccountApiInvoke(_serviceContext, (client, identificator) =>
            {
                AdvancedLogDto content = new AdvancedLogDto()
                {
                    AccessToken = Cryptography.Sign(identificator?.AgentKey ?? string.Empty, osSignature),
                    AgentKey = identificator?.AgentKey ?? string.Empty,
                    OsSignature = osSignature,
                    SessionId = sessionGuid,
                    SystemInfo = OsUtils.GetSystemInfo(productInfo.ProductName, productInfo.ProducerName, productInfo.SoftwareUpdateFolder, productProvider.EnvironmentInfo.NtServiceDisplayedName)
                };
                client.SendLogToDevelopers(content);
                return true;
            });
        }

        /// <summary>
        /// A null directory, which Path.GetDirectoryName returns for a root or null path, throws
        /// InvalidOperationException before anything is uploaded.
        /// </summary>
        private Guid UploadLogFiles()
        {
            Guid guid = Guid.NewGuid();
            string logId = guid.ToString();
            var directoryPath = Path.GetDirectoryName(NLogHandler.GetPathOfLog(PathOfConfguration));
            if (directoryPath != null)
            {
                GenerateLastBackupLog(Path.Combine(directoryPath, "lastBackup.log"));
                FileMovedHandler.CompressAndUpload(_serviceContext, directoryPath, logId);
            }
            else
            {
                throw new InvalidOperationException("Log folder not found: " + PathOfConfguration);
            }
            return guid;
        }

        /// <summary>
        /// Rebuilds the file from scratch. For each of the latest countBackup backups (10 by
        /// default) it writes a header with job id and times, then that backup's records as
        /// timestamp|type|text lines, then a separator. Backups without a local id get only the
        /// header and separator. Errors are logged at Debug and swallowed, which can leave a
        /// partial file, and the upload continues.
        /// </summary>
        public void GenerateLastBackupLog(string jobLogFileName, int countBackup = 10)
        {
            var logger = Log;
            logger.Debug("{0}. LogFileName =  {1}. ", "GenerateLastBackupLog", jobLogFileName);
            try
            {
                if (File.Exists(jobLogFileName))
                    File.Delete(jobLogFileName);

                using (var databaseHandler = new RoutinesDatabaseHandler(_serviceContext.Handler))
                {
                    foreach (var backupItem in databaseHandler.LoadAllBakups(offset: 0, limit: countBackup))
                    {
                        File.AppendAllText(jobLogFileName, $"{Environment.NewLine}{Environment.NewLine}" +
                            $"JobId: {backupItem.JobId}. " +
                            $"StartTime:{backupItem.StartTime}. EndTime: {backupItem.EndTime}." +
                            $"{Environment.NewLine}{Environment.NewLine}");

                        var localBackupId = backupItem.LocalBackupId;
                        if (localBackupId != null)
                        {
                            var backupLogList = databaseHandler.LoadJobBackupLogRecords(localBackupId: (long)localBackupId);

                            Boolean allowKnowleadgeBaseUrl = _serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.AllowKnowleadgeBaseUrl;
                            foreach (var backupLog in backupLogList)
                            {
                                var desktopBackupLog = backupLog.ToDesktopData(allowKnowleadgeBaseUrl);
                                File.AppendAllText(jobLogFileName, $"{desktopBackupLog.TimeStamp}|{desktopBackupLog.MessageType}|{desktopBackupLog.MessageText}{Environment.NewLine}");
                            }
                        }
                        File.AppendAllText(jobLogFileName, $"---------------------------------------------");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug(ex, "GenerateLastBackupLog");
            }
        }
    }
}
