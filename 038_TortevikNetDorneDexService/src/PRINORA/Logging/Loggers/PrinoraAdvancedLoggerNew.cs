/*
 * Supplies the NLog-based logger for the Prinora advanced log, and adds a report of recent backups
 * to the files it hands over for upload. GetFilesForUpload writes a temporary lastbackup.log next
 * to the current log file, or into the temp folder. WriteLastBackupsLog fills that file from the
 * routines database. The file is then appended to the log file list and passed to the base
 * GetFilesForUpload overload, and it is deleted afterwards whether or not that succeeded.
 * GetDefaultConfiguration fills the folder and level placeholders of the embedded Prinora
 * template.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Net.Tortevik.DorneDex.Context;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Provider.Context;
using NLog;
using NLog.Targets;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging.Def;
using Tortevik.Net.DorneDex.Service.Properties;
using Tortevik.Net.DorneDex.Service.State.States.Business;
using PRINORA.Channel.Contract.DataContract.JobLog;

// ReSharper disable once CheckNamespace
namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.Loggers
{
    /// <summary>
    /// class logger
    /// </summary>
    public class PrinoraAdvancedLoggerNew : CombinedNLogBase
    {
        /// <summary>
        /// Fixed name of the temporary backup report. Each upload overwrites a file with this name
        /// in the chosen folder and then removes it.
        /// </summary>
        private const string LastBackupsLogFileName = "lastbackup.log";

        /// <summary>
        /// full file name configuration file
        /// </summary>
        private string _configurationFullFileName;

        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="serviceContext"></param>
        public PrinoraAdvancedLoggerNew(ServiceContext serviceContext)
            :base(serviceContext)
        {
            
        }

        #region logger initialization

        /// <summary>
        /// full file name configuration file
        /// </summary>
        public override string ConfigurationFullFileName
        {
            get
            {
                // Cached after the first read. This is the same LogDefs entry the DorneDex
                // advanced logger uses.
                return _configurationFullFileName ??
                       (_configurationFullFileName = LogDefs.AdvancedLogConfigurationFullFileName);
            }
        }

        #endregion

        protected override IEnumerable<string> TargetNames
        {
            get
            {
                yield return "PrinoraAdvancedLogFileWrapper";
            }
        }

        public static string DefaultPathToLogFolder
        {
            get
            {
                var productInfo = ProductInfo.ProductProvider.ProductInfo;
                // For a product named "X" this gives "<temp path>/X/Log".
                return Path.Combine(Path.GetTempPath(), productInfo.ProductName, "Log");
            }
        }

        public static PrinoraAdvancedLogLevel DefaultLogLevel
        {
            get
            {
                // Used when no Prinora log state object is stored. This differs from the DorneDex
                // advanced logger, whose default is Off.
                return PrinoraAdvancedLogLevel.Debug;
            }
        }

        private static ILogger Log
        {
            get
            {
                // The logger is resolved on every access; GetCurrentClassLogger names it after
                // this class.
                return LogManager.GetCurrentClassLogger();
            }
        }

        public override IDictionary<string, IEnumerable<FileInfo>> GetFilesForUpload()
        {
            var log = Log;
            {
                log.Debug("{0}. Begin.", nameof(GetFilesForUpload));

                IDictionary<string, IEnumerable<FileInfo>> result;
                // ToList makes a separate list, so the report file can be appended without
                // touching LogFileFullNames.
                var fileNames = LogFileFullNames.ToList();

                // Определяем путь для лог-файла (tempDir)
                var alogFilePath = LogFileFullName;
                string backupHistoryDir;
                // Folder choice works like this. A blank LogFileFullName falls back to the temp
                // path. A directory that does not exist, or a null directory name
                // (Directory.Exists returns false for it), also falls back to the temp path.
                // Otherwise the log file's own folder is used.
                if (string.IsNullOrWhiteSpace(alogFilePath))
                {
                    backupHistoryDir = Path.GetTempPath();
                }
                else
                {
                    backupHistoryDir = Path.GetDirectoryName(alogFilePath);
                    if (!Directory.Exists(backupHistoryDir))
                    {
                        backupHistoryDir = Path.GetTempPath();
                    }
                }

                // Полный путь к lst.
                var lastBackupLogFullFileName = Path.Combine(backupHistoryDir, LastBackupsLogFileName);

                try
                {
                    // Создаем файл логов последних бекапов.
                    using (var f = new FileStream(lastBackupLogFullFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // WriteLastBackupsLog catches its own errors. If the database or state
                        // read fails, a partial or empty report is still added to the upload list.
                        WriteLastBackupsLog(f);
                    }

                    // Добавляем к файлам для отправки на сервер.
                    fileNames.Add(lastBackupLogFullFileName);
                    
                    // Any exception from building the upload set is logged and rethrown. The
                    // finally block still removes the report file first.
                    result = GetFilesForUpload(fileNames);
                }
                catch (Exception ex)
                {
                    log.Error(ex, nameof(GetFilesForUpload));
                    throw;
                }
                finally
                {
                    // Удаляем файл старых бекапов.
                    if (File.Exists(lastBackupLogFullFileName))
                    {
                        // The report exists only for the duration of this call. A failed delete is
                        // logged as a warning and is not rethrown, so it cannot replace the result
                        // or the original exception.
                        try
                        {
                            File.Delete(lastBackupLogFullFileName);
                        }
                        catch (Exception ex)
                        {
                            log.Warn(ex, "{0}. Filed to delete file: \"{1}\".", nameof(GetFilesForUpload), lastBackupLogFullFileName);
                        }
                    }
                }

                log.Debug("{0}. Return: \"{1}\".", nameof(GetFilesForUpload), result);

                return result;
            }
        }

        public override string GetDefaultConfiguration()
        {
            var result = Resources.PrinoraAdvancedLoggerConfiguration;
            // A null StateObject falls back to Debug. The level is inserted into the template as
            // its enum member name.
            var logLevel = ServiceContext.ServiceStates.PrinoraLogStateManager.StateObject?.PrinoraAdvancedLogLevel ?? DefaultLogLevel;
            var fileLogFolder = DefaultPathToLogFolder;
            result = result.Replace("{prinora:log-folder}", fileLogFolder)
                .Replace("{prinora:log-level}", logLevel.ToString());

            return result;
        }

        /// <summary>
        /// Writes up to backupsCountMax backups (10 by default). Each backup gets a header with job
        /// id, start time and end time, then up to 2048 of its log records as "time|type|text"
        /// lines, then a dashed separator line.
        /// </summary>
        public void WriteLastBackupsLog(Stream stream, int backupsCountMax = 10)
        {
            var log = Log;
            {
                log.Debug("{0}. Begin.", nameof(WriteLastBackupsLog));

                try
                {
                    // Получаем параметр о разрешении отображения Ссылки из лицензии на KBase.
                    bool licenseStatesAllowKnowledgeBaseUrl = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.AllowKnowleadgeBaseUrl;
                    using (var dh = new RoutinesDatabaseHandler(ServiceContext.Handler))
                    using (var writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        // Offset 0 with the limit takes the first page of backups in whatever
                        // order LoadAllBakups returns them.
                        var backupItems = dh.LoadAllBakups(offset: 0, limit: backupsCountMax);

                        // Пробегаемся по всем элементам.
                        foreach (var backupItem in backupItems)
                        {
                            writer.WriteLine();
                            writer.WriteLine();
                            // Записываем префикс item - в каждом блоке.
                            writer.WriteLine("JobId: {0}. StartTime: {1}, EndTime: {2}.", backupItem.JobId, backupItem.StartTime, backupItem.EndTime);
                            writer.WriteLine();
                            writer.WriteLine();

                            var backupId = backupItem.LocalBackupId;
                            // A backup without a local id gets only its header and the separator,
                            // with no record lines.
                            if (backupId != null)
                            {
                                IEnumerable<JobBackupLogRecord> jobBackupLogRecords = dh.LoadJobBackupLogRecords(
                                    backupId: (long)backupId,
                                    fullTextMessage: true, 
                                    limit: 2048);

                                foreach (var jobBackupLogRecord in jobBackupLogRecords)
                                {
                                    var logRecord = jobBackupLogRecord.ToDesktopData(licenseStatesAllowKnowledgeBaseUrl);
                                    writer.WriteLine("{0}|{1}|{2}",
                                        logRecord.TimeStamp,
                                        logRecord.MessageType,
                                        logRecord.MessageText);
                                }
                            }

                            writer.WriteLine("---------------------------------------------");
                        }

                        writer.Flush();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, whether in the state read, the database calls or the writing,
                    // is logged at Debug level and swallowed, so callers never get an exception
                    // from this method.
                    log.Debug(ex, nameof(WriteLastBackupsLog));
                }

                log.Debug("{0}. Return.", nameof(WriteLastBackupsLog));
            }
        }
    }
}
