using System;
using System.ServiceModel;
using NLog;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Web.Client.Jobs;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;
using PRINORA.Channel.Contract.DataContract.JobLog;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.Worker.Operation;
using PRINORA.Channel.Contract.DataContract.Log;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Client.Content;
using Net.Tortevik.DorneDex.Log.ClientContent;
using PRINORA.Channel.Contract.DataContract.AdvancedLog;
using Tortevik.Net.DorneDex.Service.Job.Sql.Source;
using PRINORA.Channel.Contract.DataContract.Credentials;
using System.Linq;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.Permission;
using PRINORA.Channel.Contract.DataContract.Schedule;
using PRINORA.Channel.Contract.DataContract.System;
using Tortevik.SqlServerMeta;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context;
using Net.Tortevik.DorneDex.Defs.Date;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Business;
using Net.Tortevik.DorneDex.Job.Business.Abstractions;
using Net.Tortevik.DorneDex.Job.Business.Data;
using Net.Tortevik.DorneDex.Job.Business.Destination.RetentionApply;
using Net.Tortevik.DorneDex.Job.Business.Ext;
using Net.Tortevik.DorneDex.Job.Business.Impl.Business;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Retention.Info;
using Net.Tortevik.DorneDex.Messages.Data.Send;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using PRINORA.Channel.Contract;
using PRINORA.Channel.Contract.OperationContract;
using PRINORA.Channel.Contract.DataContract.ConnectionResponse;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;
using PRINORA.Channel.Contract.DataContract.JobInfo.Destinations;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.JobInfo.NotificationTransport;
using PRINORA.Channel.Contract.DataContract.Notification;
using DorneDex.Job.PostgreSql.Impl.Operations;
using Xds.Core.BinarySerializer;
using Tortevik.Net.DorneDex.Service.PRINORA.DbmsBinPathResolver.MySql;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Common.Notification;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Job.Business.Destination.Interface.Client;
using Net.Tortevik.DorneDex.Job.Business.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Job.Business.Destination.Provider.Impl.DestinationManager;
using Net.Tortevik.DorneDex.Job.Business.Destination.Provider.Impl.DestinationsManager;
using Net.Tortevik.DorneDex.Job.GlobalDb.Data;
using Net.Tortevik.DorneDex.Job.GlobalDb.GlobalDb;
using Net.Tortevik.DorneDex.Job.Mysql;
using Net.Tortevik.DorneDex.Job.Sql.Impl.Operations;
using Net.Tortevik.DorneDex.Main.Ext;
using Net.Tortevik.DorneDex.Messages.Data.Agent.Info;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.BackupOption.Sql;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.Credentials;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.ScheduleInfo;
using Net.Tortevik.DorneDex.Messages.Data.Notifcation;
using Net.Tortevik.DorneDex.Messages.Data.Notifcation.Base;
using Net.Tortevik.DorneDex.Messages.Data.Plan;
using Net.Tortevik.DorneDex.Messages.ForClient.Data.JobInfo;
using Net.Tortevik.DorneDex.Net.Client.Messages;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.JobDestination;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.Notifcation;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.SystemInfo;
using Net.Tortevik.DorneDex.Net.Client.Messages.Enum;
using Net.Tortevik.DorneDex.Web.Client;
using Net.Tortevik.DorneDex.Web.Client.Agents;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Operations;
using Tortevik.Net.DorneDex.Job.Sql.LastBackupFolder;
using Tortevik.Net.DorneDex.Job.Sql.Manager;
using Tortevik.Net.DorneDex.Service.Communication.Messages;
using Tortevik.Net.DorneDex.Service.Database;
using Tortevik.Net.DorneDex.Service.Job;
using Tortevik.Net.DorneDex.Service.Schedule;
using Tortevik.Net.DorneDex.Service.SewBackup;
using Tortevik.Net.DorneDex.Service.SewBackup.Data;
using Tortevik.Net.DorneDex.Service.SewBackup.PublicDestination;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.Net.DorneDex.Service.Stateless;
using Tortevik.Net.DorneDex.Service.Svc;
using Tortevik.Net.DorneDex.Service.Worker;
using Tortevik.Net.DorneDex.Service.Worker.Operation.Modules;
using Tortevik.Net.DorneDex.Service.Worker.Operation.Modules.Logging;
using Tortevik.Net.DorneDex.Service.Worker.Operation.SendEmail;
using Tortevik.Net.DorneDex.Service.WorkerAgent.ProxyUpdater;
using Tortevik.Net.DorneDex.Service.WorkerAgent.Restore;
using Tortevik.Net.DorneDex.Service.WorkerAgent.Restore.Local.Sql.Source;
using Tortevik.Net.DorneDex.Service.WorkerAgent.Restore.Operation;
using Tortevik.Net.DorneDex.Service.WorkerAgent.Restore.Processor.Impl.MethodProcessor;
using Tortevik.Net.DorneDex.Service.WorkerAgent.Restore.Processor.Impl.MethodProcessor.ext;
using Tortevik.Net.DorneDex.Service.WorkerAgent.Restore.Restoration;
using Tortevik.Net.DorneDex.Service.WorkerAgent.WorkerHost;
using NLog.Fluent;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.Bin;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql.StringCodec;
using PRINORA.Channel.Contract.DataContract.Log.SystemEventLog.Record;
using Net.Tortevik.DorneDex.Common.Serializer;
using Net.Tortevik.DorneDex.Context;
using Net.Tortevik.DorneDex.Defs.Info.FileInfo;
using Net.Tortevik.DorneDex.Job.Business.Backup.Emergency;
using Net.Tortevik.DorneDex.Job.Business.Data.Ftp.Logging;
using Net.Tortevik.DorneDex.Job.Business.Destination.Interface;
using Net.Tortevik.DorneDex.Job.Business.Destination.Interface.App;
using Net.Tortevik.DorneDex.Job.Business.Destination.Provider.Data.Abstraction;
using Net.Tortevik.DorneDex.Job.GlobalDb.GlobalDb.ext;
using Net.Tortevik.DorneDex.Job.Sql;
using Net.Tortevik.DorneDex.Job.Sql.Impl;
using Net.Tortevik.DorneDex.Job.Sql.Impl.Backup.Logger;
using Net.Tortevik.DorneDex.Job.Sql.Impl.Impl;
using Net.Tortevik.DorneDex.Job.Sql.Trace;
using Net.Tortevik.DorneDex.Job.Sql.Trace.Data;
using Net.Tortevik.DorneDex.Log;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Info.Ftp;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Info.GoogleDrive;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Info.OAuth;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.Common;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.Common.Enum;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.Credentials.DatabaseDiscovererInfo;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.MailError;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.NotificationTransport;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.Options;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.ShallowBackup;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.TimeoutPolicy;
using Net.Tortevik.DorneDex.Messages.Data.Notifcation.ext;
using Net.Tortevik.DorneDex.Messages.Data.Plan.Options;
using Net.Tortevik.DorneDex.Messages.Data.Repository;
using Net.Tortevik.DorneDex.Messages.Data.Retention;
using Net.Tortevik.DorneDex.Messages.Data.Statistics;
using Net.Tortevik.DorneDex.Messages.Data.Statistics.Data;
using Net.Tortevik.DorneDex.Messages.Data.WorkerAgent;
using Net.Tortevik.DorneDex.Messages.ForClient.Data.DBMS;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.EmailError;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.JobInfo;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.SqlSource;
using Net.Tortevik.DorneDex.Net.Client.Messages.Updater;
using Net.Tortevik.DorneDex.Public;
using Net.Tortevik.DorneDex.Service.PRINORA.DbmsBinPathResolver;
using Net.Tortevik.DorneDex.Service.PRINORA.MySql;
using Net.Tortevik.DorneDex.Service.Worker.Operation.LimitHelper;
using Net.Tortevik.DorneDex.Service.Worker.Operation.NotificationHandler;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Loging;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.Operation._Job;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.Processor.Impl.MethodProcessor.Source;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.Restoration.Impl.RestoreExe;
using Net.Tortevik.DorneDex.Service.WorkerHost.version;
using Net.Tortevik.DorneDex.Web.Client.Repository;
using PRINORA.Channel.Contract.DataContract.AppOptions;
using PRINORA.Channel.Contract.DataContract.JobActiveBackupAlgorithm;
using PRINORA.Channel.Contract.DataContract.Licence;
using PRINORA.Channel.Contract.DataContract.Log.SystemEventLog;
using PRINORA.Channel.Contract.DataContract.TimeoutPolicy;
using Microsoft.Win32;
using NLog.Common;
using Tortevik.Net.DorneDex.Service.Communication.Local;
using Tortevik.Net.DorneDex.Service.State;
using Tortevik.Net.DorneDex.Service.State.States.Impl;
using Tortevik.NET.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.PipeToService;
using Tortevik.Net.DorneDex.Service.Worker.Operation.SqlServer;
using Tortevik.Net.DorneDex.Service.WorkerAgent;
using Tortevik.Net.DorneDex.Service.WorkerAgent.Restore.RestoreTableLayout;
using PRINORA.Channel.Contract.DataContract.Update;
using Net.Tortevik.DorneDex.Job.Business.Sql.Source;
using Net.Tortevik.DorneDex.Job.Interface;
using Net.Tortevik.DorneDex.Job.Interface.GlobalSettings;
using Net.Tortevik.DorneDex.Job.Sql.Discoverer;
using Net.Tortevik.DorneDex.Job.Trace.SqlServer;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.Agents;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.Common;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.Imap;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.JobInfo.BackupOption.Sql;
using Net.Tortevik.DorneDex.Net.Client.Messages.Data.Notifcation.Notification;
using Net.Tortevik.DorneDex.Net.Client.Messages.Repository;
using Net.Tortevik.DorneDex.Service.Worker.Operation.NotificationHandler.NotificationSender;
using Net.Tortevik.DorneDex.Service.Worker.Operation.SendEmail.Handler;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.Processor.Impl.MethodProcessor.Source.Handler;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.Restoration.Impl.Source;
using PRINORA.Channel.Contract.DataContract.AdvancedLog.CreateAdvancedLog;
using PRINORA.Channel.Contract.DataContract.AppUpdate;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql.LastBackupFromDesktop;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql.Validation;
using PRINORA.Channel.Contract.DataContract.JobLog.JobObject;
using PRINORA.Channel.Contract.DataContract.Log.SystemEventLog.DatabaseRecord;
using PRINORA.Channel.Contract.DataContract.Log.SystemEventLog.FileRecord;
using PRINORA.Channel.Contract.DataContract.Structure;
using PRINORA.Channel.OperationContract.Encryption;
using PRINORA.Channel.Contract.DataContract.Destination.PcloudDestination;
using XDSerialization;
using Tortevik.Net.DorneDex.Service.Worker.Operation.ext;
using Net.Tortevik.DorneDex.Network.Common.PortConnectionInfo;
using Net.Tortevik.DorneDex.Network.Common.PortConnectionInfo.Operation;
using Net.Tortevik.DorneDex.Network.Encryption;
using Tortevik.Net.DorneDex.Service.WorkerAgent.Restore.Processor.Impl.MethodProcessor.MethodHandlerProvider;
using PRINORA.Channel.Contract.DataContract.Destination.KonatalixDestination;
using PRINORA.Channel.Contract.DataContract.Log.SystemEventLog.Param;
using Net.Tortevik.DorneDex.Job.Business.Result.Data;
using Net.Tortevik.DorneDex.Job.Sql.Data;
using Net.Tortevik.DorneDex.Job.Sql.Impl.Source;
using Net.Tortevik.DorneDex.Job.Sql.Source;
using Net.Tortevik.DorneDex.Job.Sql.Source.Operation.Servise1C;
using Net.Tortevik.DorneDex.Log.Job;
using Net.Tortevik.DorneDex.Service.Worker.Operation.SourceOperation;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.ext;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.Restoration.Data;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.Restoration.Impl.RestorationOperation;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.Restoration.Restore;
using Tortevik.NET.DorneDex.Job.Sql;
using Net.Tortevik.DorneDex.Service.Job.Sql.Source.Handler;
using Net.Tortevik.DorneDex.Service.PRINORA.Upnp.Router;
using PRINORA.Channel.Contract.DataContract.Ftp;
using Net.Tortevik.DorneDex.Service.Worker.Operation.Modules.Upnp;
using Net.Tortevik.DorneDex.Service.Worker.Operation.Modules.Cleanup;
using Net.Tortevik.DorneDex.Service.WorkerAgent.Restore.Impl.MethodApply;
using Net.Tortevik.DorneDex.Service.PRINORA.Upnp.Data;
using Net.Tortevik.DorneDex.Service.Communication.Local.AppNotification;
using Net.Tortevik.DorneDex.Job.Sql.Notification;
using Net.Tortevik.DorneDex.Job.Sql.Valid;
using Net.Tortevik.DorneDex.Job.Trace;
using Net.Tortevik.DorneDex.Job.Trace.Server;
using Net.Tortevik.DorneDex.Job.Trace.Source;
using Tortevik.Net.DorneDex.Service.Worker.Operation.PublicUpload;
using DorneDex.Job.Cli;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Net.Tortevik.DorneDex.Service.Worker.Operation.Modules.Destinations;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Info.File;
using Net.Tortevik.DorneDex.Messages.Data.JobInfo.Options.key;
using Tortevik.Net.DorneDex.Job.Sql.Caller;
using Net.Tortevik.DorneDex.Service.Worker.Operation.LimitHelper.Model;
using DorneDex.Job.PhpMySql;
using System.Data;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.ServerFeature;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql.Validation.TimeoutPolicy;
using PRINORA;
using PRINORA.Defs.Param.command;
using JobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp;

public partial class DesktopAppService : IDesktopAppService
{
    /// <summary>
    /// Builds the desktop view of one finished backup run: credentials summary, per-object results
    /// and the job objects. Failures never reach the WCF channel as faults; they are logged and
    /// returned inside the response.
    /// </summary>
    public ResponseInfo<JobBackupObjectsInfo> LoadJobObjects(long backupId)
    {
        var log = Log;

        log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(LoadJobObjects), backupId);

        // The response is created before the try block and already holds BackupId. That way an
        // error response still tells the caller which run it refers to.
        var response = new ResponseInfo<JobBackupObjectsInfo>(new JobBackupObjectsInfo
        {
            BackupId = backupId
        });

        try
        {
            int jobId;
            // This handler is a using declaration, so it lives until the method returns. It must
            // outlive the inner context handler block because the restore mapping below reads from
            // both handlers at once.
            using var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler);

            // Only the LocalId column is requested, so nothing else on the returned record should
            // be relied on here. If no record exists for the id, the null-forgiving access throws
            // a NullReferenceException. The catch below turns that into an error response.
            jobId = dbHandler.LoadJobBackupRecord(backupId: backupId, loadEnd: true,
                columns: GlobalJobBackupHeaderRecordColumns.LocalId)!.LocalId;
            using (var contextDbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
            {
                var jobData = contextDbHandler.Jobs.LoadJobDataInfo(jobId: new JobId(jobId), fullLoad: false);
                // Credentials are optional on a job. When JobCredentialsId is null no lookup is
                // made, and ServerType, CredentialName and CredentialsId keep their defaults in
                // the response.
                var credentials = jobData.JobCredentialsId == null
                    ? null
                    : contextDbHandler.ClientContent.LoadJobCredentialsInfo(jobCredentialsId: jobData.JobCredentialsId);
                log.Debug("{0}. JobCredentialsInfo: \"{1}\".", nameof(LoadJobObjects), credentials);
                if (credentials != null)
                {
                    response.Value.ServerType = credentials.ServerType;
                    response.Value.CredentialName = credentials.GenerateName();
                    // LocalId is cast down to int for the desktop contract.
                    response.Value.CredentialsId = (int)jobData.JobCredentialsId.LocalId;
                }

                log.Debug("{0}. JobId: \"{1}\".", nameof(LoadJobObjects), jobId);
                // rowLimit of int.MaxValue requests every result row of this run in one call. With
                // no parent result id given, the lookup is not narrowed to a parent result.
                response.Value.JobBackupResults =
                    (dbHandler.LoadJobBackupObjectResultRecords(
                            parentJobBackupRecordId: backupId,
                            loadEnd: true,
                            parentJobBackupObjectResultRecordId: null,
                            rowLimit: int.MaxValue))
                    .Select(x => x.ToDesktopData())
                    .ToArray();

                // The object list depends on the job kind. Backup and MultiDatabase jobs read
                // backup object infos, and Restore jobs read restore object infos, which also need
                // the routines handler to map. Any other job type yields an empty array, not an
                // error, so the desktop side gets results with no objects.
                response.Value.JobObjects = ((JobType)jobData.JobType) switch
                {
                    JobType.Backup or JobType.MultiDatabase =>
                        dbHandler.LoadBackupObjectInfos(backupId: backupId, fullLoad: false).Select(x => x.ToDesktopData(contextDbHandler)).ToArray(),
                    JobType.Restore =>
                        dbHandler.LoadRestoreObjectInfos(backupId: backupId, fullLoad: false).Select(x => x.ToDesktopData(contextDbHandler, dbHandler)).ToArray(),
                    _ =>
                        []
                };
            }
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(LoadJobObjects));
            // SetError records the exception on the response that was already partly filled.
            // Values assigned before the failure, such as the credential fields, may still be
            // present alongside the error.
            response.SetError(ex);
        }

        // The full response, including an error if one was set, is logged on every path before
        // returning.
        log.Debug("{0}. Return: \"{1}\".", nameof(LoadJobObjects), response);

        return response;
    }

    /// <summary>
    /// Returns the folder for kept files of a job identified by its local id. Any exception from
    /// the lookup becomes an error response instead of a fault.
    /// </summary>
    public ResponseInfo<string> GetKeepedFilesFolder(int localJobId)
    {
        var log = Log;

        log.Debug("{0}. Begin. LocalJobId: \"{1}\".", nameof(GetKeepedFilesFolder), localJobId);

        ResponseInfo<string> response;
        try
        {
            // The local int id is wrapped in JobId before the lookup, matching how LoadJobObjects
            // addresses jobs.
            response = new(ClientContentHandler.GetKeepedFilesFolder(new JobId(localJobId), ServiceContext));
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(GetKeepedFilesFolder));
            response = new(ex);
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(GetKeepedFilesFolder), response);

        return response;
    }

    /// <summary>
    /// Reports where the MySQL command-line tools are found, as resolved by the shared resolver
    /// handler with the current service context.
    /// </summary>
    public ResponseInfo<MySqlBinPathInfo> GetMySqlBinPathInfo()
    {
        var log = Log;

        log.Debug("{0}. Begin.", nameof(GetMySqlBinPathInfo));

        ResponseInfo<MySqlBinPathInfo> response;
        try
        {
            response = new(MySqlBinPathResolverHandler.GetBinPathInfo(ServiceContext));
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(GetMySqlBinPathInfo));
            response = new(ex);
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(GetMySqlBinPathInfo), response);

        return response;
    }

    /// <summary>
    /// Asks the resolver to start fetching the MySQL tools from the given url. True means only that
    /// StartDownload returned without throwing. Any exception, including one about the url, comes
    /// back as an error response.
    /// </summary>
    public ResponseInfo<bool> StartMySqlBinFilesDownload(string downloadUrl)
    {
        var log = Log;

        log.Debug("{0}. Begin. Url: \"{1}\".", nameof(StartMySqlBinFilesDownload), downloadUrl);

        ResponseInfo<bool> response;
        try
        {
            MySqlBinPathResolverHandler.StartDownload(ServiceContext, downloadUrl);
            response = new(true);
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(StartMySqlBinFilesDownload));
            response = new(ex);
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(StartMySqlBinFilesDownload), response);

        return response;
    }

    /// <summary>
    /// Cancels a download identified by the same url string that was passed to
    /// StartMySqlBinFilesDownload. Unlike start, no service context is passed.
    /// </summary>
    public ResponseInfo<bool> CancelMySqlBinFilesDownload(string downloadUrl)
    {
        var log = Log;

        log.Debug("{0}. Begin. Url: \"{1}\".", nameof(CancelMySqlBinFilesDownload), downloadUrl);

        ResponseInfo<bool> response;
        try
        {
            MySqlBinPathResolverHandler.CancelDownload(downloadUrl);
            response = new();
        }
        catch (Exception ex)
        {
            log.Error(ex, nameof(CancelMySqlBinFilesDownload));
            response = new(ex);
        }

        log.Debug("{0}. Return: \"{1}\".", nameof(CancelMySqlBinFilesDownload), response);

        return response;
    }

    /// <summary>
    /// The logger is looked up on each access, so each method reads it once into a local and reuses
    /// that for all its log calls.
    /// </summary>
    private static Logger Log => LogManager.GetCurrentClassLogger();
}
