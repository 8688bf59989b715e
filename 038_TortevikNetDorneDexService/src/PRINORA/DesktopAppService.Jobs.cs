/*
 * Exposes job storage to a desktop client through the service contract. Most public methods open a
 * short-lived ContextDatabaseHandler, do one read or write against its Jobs, Profile or
 * ClientContent store, and convert between service-side models and contract types with the
 * ToServiceData and ToDesktopData extensions. Every public method catches all exceptions, logs
 * most of them, and returns them inside ResponseInfo instead of throwing, so a caller tells
 * success from failure by inspecting the response. Job and schedule settings are stored as strings
 * produced by XDataSerializer. SaveJobInfo and LoadLastJobInfo both need the job's server type:
 * one uses it to shape the serialized data, the other to pick the concrete type to deserialize
 * into. Beyond ServiceContext and Log, the methods share no state and need no particular call
 * order.
 */
using System;
using System.ComponentModel;
using System.Linq;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using DorneDex.Destination.Provider.Data;
using Tortevik.SqlServerMeta;
using DorneDex.Job.PostgreSql.Impl;

namespace Tortevik.Net.DorneDex.Service.PRINORA
{
    public partial class DesktopAppService : global::PRINORA.Channel.Contract.OperationContract.IDesktopAppService
    {
        #region Служебные методы

        /// <summary>
        /// Сохраняет информацию по задаче
        /// </summary>
        /// <param name="jobId">Идентификатор задачи(задача должна существовать в БД)</param>
        /// <param name="jobInfo">Информация по задаче</param>
        /// <returns> Идентификатор задачи </returns>
        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<int> SaveJobInfo(int? jobId, global::PRINORA.Channel.Contract.DataContract.JobInfo.JobInfo jobInfo)
        {
            Log.Debug("{0}. JobId: \"{1}\"", nameof(SaveJobInfo), jobId);

            // Assigned on both the success path and the catch path, so it always holds a value
            // when it is logged and returned at the end.
            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<int> contractResult;

            try
            {
                //Получаем тип SQL - сервера
                //Database
                var serverType = ServerType.Undefined;
                // The server type is looked up only for an existing job. A new job (null jobId),
                // or a stored job with no ServerType, is serialized with ServerType.Undefined.
                if (jobId != null)
                {
                    // This handler is disposed before serialization, and a second handler is
                    // opened for the save, so the read and the write use separate handler
                    // instances.
                    using (var database = new ContextDatabaseHandler(ServiceContext.Handler))
                    {
                        var shortInfo = database.Jobs.LoadJobShortInfo(new JobId(jobId.Value), false);
                        if (shortInfo != null && shortInfo.ServerType != null)
                        {
                            serverType = shortInfo.ServerType.Value;
                        }
                        Log.Debug("{0}. ServerType: \"{1}\"", nameof(SaveJobInfo), serverType);
                    }
                }

                //Сериализация
                string value;
                using (var sr = new XDataSerializer(true))
                {
                    // The contract JobInfo is converted to the service model using the server type
                    // found above, then serialized to the string that the store keeps.
                    value = sr.Serialize(jobInfo.ToServiceData(serverType));
                }

                //Save - в БД
                int id;
                using (var database = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // A null jobId is passed on as a null JobId rather than as a JobId built from
                    // a value. Whatever id the store returns becomes the response value.
                    id = database.Jobs.SaveJobInfo(jobId.HasValue ? new JobId(jobId.Value) : null, value);
                }

                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<int>(id);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SaveJobInfo));
                // The caught exception is carried back to the client in the response rather than
                // rethrown.
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<int>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(SaveJobInfo), contractResult);
            return contractResult;
        }

        /// <summary>
        /// Удаляет задачу по идентификатору
        /// </summary>
        /// <param name="jobId">Идентификатор задачи</param>
        /// <returns> Признак успешного удаления </returns>
        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool> DeleteJob(int jobId)
        {
            Log.Debug("{0}. JobId: \"{1}\"", nameof(DeleteJob), jobId);

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool> contractResult;

            try
            {
                using (var database = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    database.Jobs.DeleteJob(new JobId(jobId));
                }
                // True is reached only when DeleteJob returns without throwing. Any failure goes
                // to the catch, so this method never returns a false value.
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool>(true);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(DeleteJob));
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(DeleteJob), contractResult);
            return contractResult;
        }

        /// <summary>
        /// Сохраняет информацию по расписанию задачи
        /// </summary>
        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool> SaveScheduleInfo(int jobId,
                                                                                     global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo scheduleInfo)
        {
            Log.Debug("{0}. ScheduleInfo: \"{1}\"", nameof(SaveScheduleInfo), scheduleInfo);

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool> contractResult;

            try
            {
                using (var database = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    //Сериализация
                    string value;
                    using (var sr = new XDataSerializer(true))
                    {
                        value = sr.Serialize(scheduleInfo.ToServiceData());
                    }

                    // Enabled is passed to the store as its own argument, alongside the serialized
                    // schedule string built from the same scheduleInfo.
                    database.Jobs.SaveScheduleInfo(new JobId(jobId), value, scheduleInfo.Enabled);
                }
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool>(true);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SaveScheduleInfo));
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(SaveScheduleInfo), contractResult);
            return contractResult;
        }

        /// <summary>
        /// Applies only TempFolder from the common settings, storing it as the agent profile's
        /// WorkingDir. The response is true even when nothing needed changing.
        /// </summary>
        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool> SaveJobCommonInfo(
            global::PRINORA.Channel.Contract.DataContract.JobCommonSettingsInfo jobCommonInfo)
        {
            Log.Debug("{0}. JobCommonInfo: \"{1}\"", nameof(SaveJobCommonInfo), jobCommonInfo);

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool> contractResult;

            try
            {
                using (var database = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    AgentProfile profile = database.Profile.LoadAgentProfile();

                    //модифицируем
                    if (profile.WorkingDir != jobCommonInfo.TempFolder)
                    {
                        // The profile is written only when the folder differs. The string
                        // comparison is ordinal and case-sensitive, so "C:\Temp" against "c:\temp"
                        // counts as a change and triggers a save, while resending the same value
                        // causes no write.
                        profile.WorkingDir = jobCommonInfo.TempFolder;
                        //сохраняем в БД
                        database.Profile.SaveAgentProfile(profile, false);
                    }
                }

                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool>(true);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(SaveJobCommonInfo));
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<bool>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(SaveJobCommonInfo), contractResult);
            return contractResult;
        }

        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobCommonSettingsInfo> GetJobCommonInfo()
        {
            Log.Debug(nameof(GetJobCommonInfo));

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<JobCommonSettingsInfo> contractResult;

            try
            {
                // Building the settings is delegated entirely to DesktopAppHandler. This method
                // only wraps the result or the exception.
                contractResult =
                    new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobCommonSettingsInfo>(
                        DesktopAppHandler.GetJobCommonInfo(ServiceContext));
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(GetJobCommonInfo));
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<JobCommonSettingsInfo>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetJobCommonInfo), contractResult);

            return contractResult;
        }

        /// <summary>
        /// Возвращает настройки задачи
        /// </summary>
        /// <param name="id">ID задачи</param>
        /// <returns>Настройки задачи</returns>
        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.BaseJobSettingsInfo> LoadJobSettings(int id)
        {
            Log.Debug("{0}. Id: \"{1}\"", nameof(LoadJobSettings), id);

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<BaseJobSettingsInfo> contractResult;

            try
            {
                var jobId = new JobId(id);

                using (var database = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    JobDataInfo data = database.Jobs.LoadJobDataInfo(jobId, true);

                    //Если задачи не существует -> отправляем пустые значения
                    if (data == null)
                    {
                        // A job that does not exist is not an error here. The client gets a
                        // successful response whose JobSettingInfo has HasValue set to false.
                        contractResult =
                            new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<BaseJobSettingsInfo>(
                                new JobSettingInfo() { HasValue = false });
                    }
                    else
                    {
                        BaseJobSettingsInfo jobSettings;
                        // The stored integer JobType selects the loader. Each loader receives the
                        // same open database handler and jobId, so all of its reads happen before
                        // the handler is disposed.
                        switch ((JobType)data.JobType)
                        {
                            case JobType.Backup:
                                jobSettings = DesktopAppHandler.LoadBackupJobSettings(ServiceContext, data, database, jobId);
                                break;
                            case JobType.Restore:
                                jobSettings = DesktopAppHandler.LoadRestoreJobSettingsInfo(ServiceContext, data, database, jobId);
                                break;
                            case JobType.Maintenance:
                                jobSettings = DesktopAppHandler.LoadMaintenanceJobSettingsInfo(ServiceContext, data, database, jobId);
                                break;
                            default:
                                // Any other stored type value throws inside the try block and ends
                                // up as an error response.
                                throw new InvalidOperationException($"Invalid job type: {(JobType) data.JobType}");
                        }

                        contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<BaseJobSettingsInfo>(jobSettings);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(LoadJobSettings));
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<BaseJobSettingsInfo>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(LoadJobSettings), contractResult);
            return contractResult;
        }

        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<SystemCredentialsInfo> LoadSystemCredentials(int jobId)
        {
            Log.Debug("{0}. JobId: \"{1}\"", nameof(LoadSystemCredentials), jobId);

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<SystemCredentialsInfo> contractResult;

            try
            {
                SystemCredentials systemCredentials;
                using (var database = new ContextDatabaseHandler(ContextHandler))
                {
                    systemCredentials = database.Jobs.LoadJobSysCredentials(new JobId(jobId));
                }

                // When no system credentials are stored, the null-conditional call yields a
                // successful response with a null value rather than an error.
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.SystemCredentialsInfo>
                    (
                        systemCredentials?.ToDesktopData()
                    );
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(LoadSystemCredentials));

                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<SystemCredentialsInfo>(e);
            }

            return contractResult;
        }

        /// <summary>
        /// Возвращает информацию по последней задаче
        /// </summary>
        /// <returns>Информацию по последней задаче</returns>
        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.JobInfo> LoadLastJobInfo()
        {
            Log.Debug("LoadLastJobInfo");

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.JobInfo> contractResult;

            try
            {
                (string, int) info;
                ServerType serverType;

                using (var database = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // Item1 is the serialized job info string and Item2 is the job id, which is
                    // used on the next line to find the server type.
                    info = database.Jobs.GetLastJobInfo();
                    // The lookup runs even when no last job exists. A missing short info or a null
                    // ServerType defaults to Mssql here, whereas SaveJobInfo falls back to
                    // Undefined in the same situation.
                    serverType = database.Jobs.LoadJobShortInfo(new JobId(info.Item2), false)?.ServerType ?? ServerType.Mssql;
                }

                if (string.IsNullOrEmpty(info.Item1))
                {
                    // An empty or null serialized string produces a ResponseInfo built with no
                    // arguments, without attempting any deserialization.
                    contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.JobInfo>();
                }
                else
                {
                    using (var sr = new XDataSerializer(true))
                    {
                        JobInfoBase jobInfoBase;
                        // The server type decides which concrete JobInfoBase subtype the XML is
                        // loaded into. Mssql, Mssql7 and Express all share the SQL Server JobInfo
                        // type.
                        switch (serverType)
                        {
                            case ServerType.Mssql:
                            case ServerType.Mssql7:
                            case ServerType.Express:
                                jobInfoBase = sr.Load<Tortevik.NET.DorneDex.Job.Sql.Impl.JobInfo>(info.Item1);
                                break;

                            case ServerType.Mysql:
                                jobInfoBase = sr.Load<MySqlJobInfo>(info.Item1);
                                break;

                            case ServerType.PhpMyAdmin:
                                jobInfoBase = sr.Load<PhpMyAdminJobInfo>(info.Item1);
                                break;

                            case ServerType.PostgreSql:
                                jobInfoBase = sr.Load<PostgreSqlJobInfo>(info.Item1);
                                break;

                            default:
                                // Any server type without a case, including Undefined, throws
                                // here. The exception is caught below and returned as an error
                                // response.
                                throw new InvalidEnumArgumentException(nameof(serverType), (int)serverType, typeof(ServerType));
                        }

                        contractResult =
                            new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.JobInfo>(
                                jobInfoBase.ToDesktopData(ServiceContext));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(LoadLastJobInfo));
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobInfo.JobInfo>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(LoadLastJobInfo), contractResult);
            return contractResult;
        }

        /// <summary>
        /// Получение информации о задачах
        /// </summary>
        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobShortInfo[]> GetAllJobs()
        {
            Log.Debug(nameof(GetAllJobs));

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobShortInfo[]> contractResult;

            try
            {
                using (var database = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    using (var routinesDatabaseHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
                    {
                        // ToArray materializes the projection while both handlers are still open.
                        // Each stored job is passed through
                        // ServiceContext.JobRunners.GetJobShortInfo before conversion, giving one
                        // entry per job in the order GetJobs returns them.
                        contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobShortInfo[]>
                        (
                            database.Jobs.GetJobs()
                                .Select(
                                    jobShortInfo => ServiceContext.JobRunners.GetJobShortInfo(jobShortInfo)
                                                                    .ToDesktopData()
                                )
                                .ToArray()
                        );
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(GetAllJobs));
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.JobShortInfo[]>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetAllJobs), contractResult);
            return contractResult;
        }

        /// <summary>
        /// Returns a backup record's LocalId together with a status derived from its header. If the
        /// caller passes no handler, the method creates its own and disposes it. A handler supplied
        /// by the caller is left undisposed, because the using variable is null in that case and
        /// using skips disposal of null.
        /// </summary>
        private Tuple<int, JobStatus> GetBackupStatus(long backupId, RoutinesDatabaseHandler handler = null)
        {
            int localId;
            JobStatus status;
            using (var routinesDatabaseHandler = handler == null ? new RoutinesDatabaseHandler(ServiceContext.Handler) : null)
            {
                // Exactly one of the two handlers is non-null, so this always reads through a live
                // handler.
                JobBackupHeaderRecord record = (handler ?? routinesDatabaseHandler).LoadJobBackupHeaderRecord(backupId);
                if (record == null)
                {
                    // A missing record yields (0, Undefined).
                    status = JobStatus.Undefined;
                    localId = 0;
                }
                else
                {
                    localId = record.LocalId;

                    // An open record (no EndTime) maps to Progress. A finished record maps to
                    // CompletedSuccess or Error according to IsSuccess, so EndTime set with
                    // IsSuccess false gives (LocalId, Error).
                    if (record.EndTime == null)
                        status = JobStatus.Progress;
                    else
                        status = record.IsSuccess
                            ? JobStatus.CompletedSuccess
                            : JobStatus.Error;
                }
            }

            return new Tuple<int, JobStatus>(localId, status);
        }

        /// <summary>
        /// Получение учётных данных службы
        /// </summary>
        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<ServiceCredentialsInfo> GetServiceCredentials()
        {
            Log.Debug(nameof(GetServiceCredentials));

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<ServiceCredentialsInfo> contractResult;

            try
            {
                // Only UserName is filled in the returned credentials, taken from
                // DesktopAppHandler.GetUserName.
                string username = DesktopAppHandler.GetUserName();

                contractResult =
                    new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<ServiceCredentialsInfo>(
                        new ServiceCredentialsInfo { UserName = username }
                    );
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(GetServiceCredentials));
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<ServiceCredentialsInfo>(e);
            }

            return contractResult;
        }

        /// <summary>
        /// Combines the stored job credentials with locally discovered SQL Server instances that
        /// have no stored Mssql credential yet.
        /// </summary>
        public global::PRINORA.Channel.Contract.DataContract.ResponseInfo<CredentialsShortInfo[]> GetAllJobShortCredentials()
        {
            Log.Debug(nameof(GetAllJobShortCredentials));

            global::PRINORA.Channel.Contract.DataContract.ResponseInfo<CredentialsShortInfo[]> contractResult;

            try
            {
                JobCredentialsShortInfo[] leftArray;
                using (var database = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    leftArray = database.ClientContent.LoadAllJobCredentialsShortInfo();
                }

                // A discovered server is dropped when a stored Mssql entry has the same name. The
                // match uses case-sensitive Equals, with a null stored name treated as an empty
                // string. Example: stored Mssql "SRV\A" and discovered "SRV\A" and "SRV\B" leave
                // only "SRV\B" here, and its Id keeps its default value.
                CredentialsShortInfo[] rightArray = SqlEnvironment.GetSqlServers()
                    .Where(x => !leftArray.Any(x1 => x1.ServerType == ServerType.Mssql && (x1.Name ?? string.Empty).Equals(x)))
                    .Select(x => new CredentialsShortInfo { Name = x, ServerType = ServerType.Mssql })
                    .ToArray();

                // Stored entries keep their LocalId as Id, so the client can tell them apart from
                // discovered servers, which carry no stored id.
                CredentialsShortInfo[] elements = leftArray.Select(
                    x => new CredentialsShortInfo
                    {
                        Id = x.Id.LocalId,
                        ServerType = x.ServerType,
                        Name = x.Name
                    }
                )
                    .ToArray();

                // Union yields the stored entries first, followed by the discovered servers that
                // remain after the filter above.
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<global::PRINORA.Channel.Contract.DataContract.Credentials.CredentialsShortInfo[]>(
                    elements.Union(rightArray).ToArray()
                );
            }
            catch (Exception e)
            {
                // The exception is returned in the response. This catch block does not call
                // Log.Error.
                contractResult = new global::PRINORA.Channel.Contract.DataContract.ResponseInfo<CredentialsShortInfo[]>(e);
            }

            Log.Debug("{0}. Return: \"{1}\"", nameof(GetAllJobShortCredentials), contractResult);
            return contractResult;
        }

        #endregion
    }
}
