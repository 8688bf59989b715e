using System;
using System.Data;
using System.Linq;
using Net.Tortevik.DorneDex.Context.Context;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Shell;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobLog;
using PRINORA.Channel.Contract.OperationContract;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Log;
using NLog;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
	/// <summary>
	/// Сервис по работе с задачами.
	/// </summary>
	public partial class DesktopAppService : IDesktopAppService
	{
		#region public implementation members

		#region Implementation of IDesktopAppService

		public ResponseInfo<JobLogDetailBase> LoadJobLogDetail(long backupId, MessageType messageType)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\"; MessageType: \"{2}\".", nameof(LoadJobLogDetail), backupId, messageType);
			ResponseInfo<JobLogDetailBase> result;
			try
			{
				// Both database handlers stay open while the detail is built, because the object
				// conversions read from them.
				using (var contextDbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					JobLogDetailBase resultInfo;
					using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
					{
						var backupInfo = dbHandler.GetBackupItem(backupId);
						// An unknown backup id is not an error. It yields a successful response
						// whose value is null.
						if (backupInfo == null)
						{
							resultInfo = null;
						}
						else
						{
							var backupStatus = GetBackupStatus(backupId, dbHandler);
							var job = contextDbHandler.Jobs.LoadJobShortInfo(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(backupStatus.Id));
							var jobType = (JobType)job.JobType;
							Log.Debug("{0}. JobType: \"{1}\".", nameof(LoadJobLogDetail), jobType);
							switch (jobType)
							{
								case JobType.BaseJob:
								case JobType.GroupChildBaseJob:
									resultInfo = new JobLogDetail.BackupLogDetailsInfo
									{
										JobId = backupStatus.Id,
										JobStatus = backupStatus.Status,
										JobBackupResultInfos = dbHandler.LoadJobBackupObjectResultRecords(backupId)
										                                .Select(x => x.ToDesktopData())
										                                .ToArray(),
										StartTime = backupInfo.StartTime,
										EndTime = backupInfo.EndTime == backupInfo.StartTime ? null : (DateTime?)backupInfo.EndTime,
										Size = backupInfo.Size,
										ArchiveSize = backupInfo.ArchiveSize,
										JobName = job?.Name,
										JobObjectInfos = dbHandler.LoadBackupObjectInfos(backupId, false)
										                          .Select(x => x.ToDesktopData(contextDbHandler))
										                          .ToArray()
									};
									break;
								case JobType.RestoreJob:
									var res = new JobLogDetail.RestoreLogDetailsInfo
									{
										JobId = backupStatus.Id,
										JobStatus = backupStatus.Status,
										StartTime = backupInfo.StartTime,
										EndTime = backupInfo.EndTime == backupInfo.StartTime ? null : (DateTime?)backupInfo.EndTime,
										JobName = job?.Name,
										JobObjectInfos = dbHandler.LoadRestoreOjbects(backupId)
										                          .Select(x => x.ToDesktopData(contextDbHandler, dbHandler))
										                          .ToArray(),
										DestinationPlacePoint = new DestinationPlacePointInfo()
									};
									// The destination comes from the restore run record when one
									// exists. Otherwise the first destination configured on the
									// job is used. If neither gives a record, the empty
									// DestinationPlacePointInfo set above is returned.
									var restoreRunInfo = dbHandler.GetRestoreRunInfo(backupId);
									if (restoreRunInfo != null)
									{
										var destinationRecord = contextDbHandler.Destinations.LoadDestinationShortDataInfo(restoreRunInfo.DestinationId);
										if (destinationRecord != null)
										{
											res.DestinationPlacePoint = new DestinationPlacePointInfo
											{
												ConfigurationName = destinationRecord.DestinationName,
												DestinationId = destinationRecord.DestinationId.LocalId,
												DestinationType = (DestinationType)(int)destinationRecord.DestinationType
											};
										}
									}
									else
									{
										var jobDestinationInfos = contextDbHandler.Jobs.LoadJobDestinationDataInfos(job.Id);
										var jobDestinationInfo = jobDestinationInfos.FirstOrDefault();
										if (jobDestinationInfo != null)
										{
											var destinationInfo = contextDbHandler.Destinations.LoadDestinationShortDataInfo(jobDestinationInfo.DestinationId);
											if (destinationInfo != null)
											{
												res.DestinationPlacePoint = new DestinationPlacePointInfo
												{
													ConfigurationName = destinationInfo.DestinationName,
													DestinationId = destinationInfo.DestinationId.LocalId,
													DestinationType = (DestinationType)(int)destinationInfo.DestinationType
												};
											}
										}
									}
									resultInfo = res;
									break;
								// Any job type other than base, group child base or restore is
								// reported to the caller as an error response.
								default:
									throw new ArgumentOutOfRangeException(nameof(JobType), jobType, "Unexpected job type.");
							}
						}
					}
					result = new ResponseInfo<JobLogDetailBase>(resultInfo);
				}
			}
			catch (Exception ex)
			{
				// Every public method catches all exceptions and returns them inside ResponseInfo,
				// so the app always gets a reply rather than a channel fault.
				Log.Error(ex, nameof(LoadJobLogDetail));
				result = new ResponseInfo<JobLogDetailBase>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(LoadJobLogDetail), result);
			return result;
		}

		/// <summary>
		/// Records are paged by offset and limit and filtered by message type, which is sent to the
		/// database as a byte.
		/// </summary>
		public ResponseInfo<JobLogRecord[]> LoadChunkJobLogDetail(long backupId, long offset, int limit, MessageType messageType)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(LoadChunkJobLogDetail), backupId);
			ResponseInfo<JobLogRecord[]> result;
			try
			{
				// When the license state object is not loaded yet, knowledge base links are
				// allowed by default.
				var allowKnowleadgeBaseUrl = ServiceContext
				                             .ServiceStates
				                             .PrinoraLicenseStateManager
				                             .StateObject?.AllowKnowleadgeBaseUrl ?? true;
				using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
				{
					result = new ResponseInfo<JobLogRecord[]>(dbHandler
					                                          .LoadJobBackupLogRecords(backupId, limit: limit, offset: offset, messageType: (byte)messageType)
					                                          .Select(record => record.ToDesktopData(allowKnowleadgeBaseUrl))
					                                          .ToArray());
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(LoadChunkJobLogDetail));
				result = new ResponseInfo<JobLogRecord[]>(ex);
			}
			Log.Debug("{0}. Return.Length: \"{1}\".", nameof(LoadChunkJobLogDetail), result);
			return result;
		}

		/// <summary>
		/// The count uses the same message type filter as the paged loader, so the app can work out
		/// the number of pages.
		/// </summary>
		public ResponseInfo<int> GetCountRecordsOfJobLogDetail(long backupId, MessageType messageType)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(GetCountRecordsOfJobLogDetail), backupId);
			ResponseInfo<int> result;
			try
			{
				using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
				{
					result = new ResponseInfo<int>(dbHandler.GetCountRecordsOfJobBackupLog(backupId, (byte)messageType));
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(GetCountRecordsOfJobLogDetail));
				result = new ResponseInfo<int>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(GetCountRecordsOfJobLogDetail), result);
			return result;
		}

		public ResponseInfo<JobLogDetailDelta> LoadDeltaJobLogDetail(long backupId, long backupLogId, MessageType messageType)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\"; BackupLogId: \"{2}\".", nameof(LoadDeltaJobLogDetail), backupId, backupLogId);
			ResponseInfo<JobLogDetailDelta> result;
			try
			{
				// Unlike the paged loader, this reads the license state without a null check, so a
				// missing state object throws and the caller gets an error response instead of
				// records.
				var allowKnowleadgeBaseUrl = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject.AllowKnowleadgeBaseUrl;
				JobLogDetailDelta resultInfo;
				using (var contextHandler = new ContextDatabaseHandler(ServiceContext.Handler))
				{
					using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
					{
						var backupRecordDelta = dbHandler.GetBackupDeltaRecord(backupId);
						var jobShortInfo = contextHandler.Jobs.LoadJobShortInfo(backupRecordDelta.JobId);

						resultInfo = new JobLogDetailDelta
						{
							Size = backupRecordDelta.Size,
							ArchiveSize = backupRecordDelta.ArchiveSize,
							JobLogRecords = dbHandler.LoadJobBackupLogRecords(backupId: backupId, fromId: backupLogId, messageType: (byte)messageType)
							                         .Select(record => record.ToDesktopData(allowKnowleadgeBaseUrl))
							                         .ToArray(),
							JobObjectInfos = dbHandler.LoadBackupObjectInfos(backupId, false)
							                          .Select(info => info.ToDesktopData(contextHandler))
							                          .ToArray(),
							JobBackupResultInfos = dbHandler.LoadJobBackupObjectResultRecords(backupId)
							                                .Select(x => x.ToDesktopData())
							                                .ToArray()
						};
						// JobObjectInfos is filled first with backup objects and then replaced by
						// job type. Restore jobs get their restore objects instead, and any other
						// job type, including group child jobs, keeps the backup objects set
						// above.
						switch ((JobType)jobShortInfo.JobType)
						{
							case JobType.BaseJob:
								resultInfo.JobObjectInfos = dbHandler.LoadBackupObjectInfos(backupId, false)
								                                     .Select(x => x.ToDesktopData(contextHandler))
								                                     .ToArray();

								break;
							case JobType.RestoreJob:
								resultInfo.JobObjectInfos = dbHandler.LoadRestoreOjbects(backupId)
								                                     .Select(x => x.ToDesktopData(contextHandler, dbHandler))
								                                     .ToArray();
								break;
						}
					}
				}
				result = new ResponseInfo<JobLogDetailDelta>(resultInfo);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(LoadDeltaJobLogDetail));
				result = new ResponseInfo<JobLogDetailDelta>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDeltaJobLogDetail), result);
			return result;
		}

		public ResponseInfo<bool> RunJob(int jobId, global::PRINORA.Channel.Contract.DataContract.BackupType backupType, string applicationKey)
		{
			Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(RunJob), jobId);
			ResponseInfo<bool> result;
			try
			{
				// BackupType's default value means the caller left the type open; the job's own
				// settings then decide. Copy-only is chosen only when the job is a SQL job whose
				// backup options say CopyOnly is true; any other job, missing options or a null
				// flag falls back to Full.
				if (backupType == default(global::PRINORA.Channel.Contract.DataContract.BackupType))
				{
					var sqBackupJobInfo = DesktopAppHandler.GetJobInfo(ServiceContext, new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(jobId)) as global::Tortevik.NET.DorneDex.Job.Sql.Impl.JobInfo;
					var copyOnly = (sqBackupJobInfo?.DatabaseBackupInfo.BackupOptions as global::Tortevik.NET.DorneDex.Job.Sql.Impl.DatabaseBackupOptions)?.CopyOnly;
					backupType = copyOnly == true ? global::PRINORA.Channel.Contract.DataContract.BackupType.CopyOnly : global::PRINORA.Channel.Contract.DataContract.BackupType.Full;
				}
				// The job is started in console run mode with the resolved backup type and the
				// caller's application key; success here means the launch call returned, not that
				// the job finished.
				AppLauncher.RunJob(ServiceContext, new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(jobId), global::Net.Tortevik.DorneDex.Job.Business.Common.Job.RunMode.FromConsole
					, new global::Net.Tortevik.DorneDex.Job.Business.Common.Job.DbSqlBackupType(backupType), applicationKey: applicationKey);
				result = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(RunJob));
				result = new ResponseInfo<bool>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(RunJob), result);
			return result;
		}

		public ResponseInfo<bool> CancelJob(long backupId)
		{
			Log.Debug("{0}. Begin. BackupId: \"{1}\".", nameof(CancelJob), backupId);
			ResponseInfo<bool> result;
			try
			{
				using (var dbHandler = new RoutinesDatabaseHandler(ServiceContext.Handler))
				{
					// The header record gives the local backup id that running processes are
					// tracked by; the backup id the app sends is not used for matching.
					var backup = dbHandler.LoadJobBackupHeaderRecord(backupId);
					// Every service process started for this backup's local id is closed. A backup
					// with no running process is still reported as cancelled.
					ServiceProcess.CloseProcesses(x => x.LocalBackupId == backup.LocalBackupId);
				}
				result = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(CancelJob));
				result = new ResponseInfo<bool>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\".", nameof(CancelJob), result);
			return result;
		}

		public ResponseInfo<string> StartDownloadBackup(long backupObjectId, int processId)
		{
			Log.Debug("{0}. BackupObjectId: \"{1}\"; ProcessId: \"{2}\"", nameof(StartDownloadBackup), backupObjectId, processId);
			ResponseInfo<string> result;
			try
			{
				// The download runs impersonating the user of the given process, so the file is
				// fetched and written with that user's rights. The impersonation ends when the
				// using block exits, including on failure.
				using (new WindowsImpersonationContextFacade(processId: processId))
				{
					result = new ResponseInfo<string>(AppLauncher.DownloadDatabaseBackup(backupObjectId));
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(StartDownloadBackup));
				result = new ResponseInfo<string>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\"", nameof(StartDownloadBackup), result);
			return result;
		}

		public ResponseInfo<bool> CancelDownload(long backupObjectId)
		{
			Log.Debug("{0}. BackupObjectId: \"{1}\"", nameof(CancelDownload), backupObjectId);
			ResponseInfo<bool> result;
			try
			{
				// Downloads are cancelled by closing processes tagged with this backup object id.
				// Returning true does not mean any process was found.
				ServiceProcess.CloseProcesses(x => x.BackupObjectId == backupObjectId);
				result = new ResponseInfo<bool>(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(CancelDownload));
				result = new ResponseInfo<bool>(ex);
			}
			Log.Debug("{0}. Return: \"{1}\"", nameof(CancelDownload), result);
			return result;
		}		

		#endregion

		#endregion

	}
}
