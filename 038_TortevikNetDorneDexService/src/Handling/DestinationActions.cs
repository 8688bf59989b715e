/*
 * Message handlers that save, delete and test backup destinations, plus an extension that produces
 * the stored form of destination data. Each handler converts the message payload into service data
 * and syncs it with the local database through the service context. It then either persists the
 * result through a per-call ContextDatabaseHandler or builds a live destination to test. Failures
 * are caught and returned in a DestinationActionResult instead of thrown. Save and delete also
 * write event-log entries; testing logs only on error.
 */
using System;
using System.Collections.ObjectModel;

using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Tools;

using Tortevik.NET.DorneDex.Job.Sql.Impl;

using DorneDex.Destination.Provider.Data;

using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Handling.Ext;

namespace Tortevik.Net.DorneDex.Service.Handling
{
	internal static class DestinationActions
	{
		/// <summary>
		/// Logs event 200 on success and event 1 on error. The result's id and name are read after
		/// SyncOfLocalDb has run.
		/// </summary>
		public static object SaveDestination(IMessage message, ServiceContext context)
		{
			DestinationActionResult result = new DestinationActionResult();;
			SystemEventLog log = new SystemEventLog(true);

			// This conversion sits outside the try, so malformed message data throws to the caller
			// instead of producing a failed result.
			DestinationDataInfo dataInfo = DestinationWebDataInfo.CreateInstance(message.Data).ToServiceData();

			try
			{
				dataInfo.SyncOfLocalDb(context);

				result.DestinationInfo = new DestinationShortDataInfo {DestinationId = dataInfo.DestinationId, DestinationName = dataInfo.DestinationName};

				using (var dbContextHandler = new ContextDatabaseHandler(context.Handler))
				{
					// Stores the copy returned by EncryptData; dataInfo itself stays as received.
					dbContextHandler.Destinations.SaveDestination(dataInfo.EncryptData());
				}

				result.IsSuccess = true;

				log.WriteInformation(200, String.Format(Strings.Ws_EventLogDestinationSaveMessage, dataInfo.DestinationName));
			}
			catch (Exception ex)
			{
				result.IsSuccess = false;
				result.Error = ex;
				result.Message = ex.GetFullMessage();

				log.WriteError(1, String.Format(Strings.Ws_EventLogDestinationSaveError, dataInfo.DestinationName) + Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
			}

			return result;
		}

		/// <summary>
		/// Follows the same pattern as SaveDestination. The row is removed by the LocalId of the
		/// synced DestinationId, and success is logged as event 201.
		/// </summary>
		public static object DeleteDestination(IMessage message, ServiceContext context)
		{
			DestinationActionResult result = new DestinationActionResult();;
			SystemEventLog log = new SystemEventLog(true);

			DestinationShortDataInfo dataInfo = DestinationShortWebDataInfo.CreateInstance(message.Data).ToServiceData();

			try
			{
				dataInfo.SyncOfLocalDb(context);

				result.DestinationInfo = new DestinationShortDataInfo() {DestinationId = dataInfo.DestinationId, DestinationName = dataInfo.DestinationName};

				using (var dbContextHandler = new ContextDatabaseHandler(context.Handler))
				{
					dbContextHandler.Destinations.DeleteDestination(dataInfo.DestinationId.LocalId);
				}

				result.IsSuccess = true;

				log.WriteInformation(201, String.Format(Strings.Ws_EventLogDestinationDeleteMessage, dataInfo.DestinationName));
			}
			catch (Exception ex)
			{
				result.IsSuccess = false;
				result.Error = ex;
				result.Message = ex.GetFullMessage();

				log.WriteError(1, String.Format(Strings.Ws_EventLogDestinationDeleteError, dataInfo.DestinationName) + Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
			}

			return result;
		}

		/// <summary>
		/// Returns whatever the destination's own test reports. Only exceptions are written to the
		/// event log.
		/// </summary>
		public static object TestDestination(IMessage message, ServiceContext context)
		{
			DestinationActionResult result = new DestinationActionResult();;

			DestinationTestDataInfo dataInfo = DestinationTestWebDataInfo.CreateInstance(message.Data).ToServiceData();

			try
			{
				JobDestinationDataInfo testJobDestinationDataInfo = dataInfo.JobDestinationInfo;

				// The job destination part is optional and is synced only when present; the
				// destination itself is always synced.
				if ( testJobDestinationDataInfo != null )
				{
					testJobDestinationDataInfo.SyncOfLocalDb(context);
				}

				dataInfo.DestinationInfo.SyncOfLocalDb(context);

				if (dataInfo.Parameters != null)
				{
					// Renames a "Path" key to "path": {"Path":"x"} becomes {"path":"x"}. If both
					// keys exist, neither is touched.
					if (dataInfo.Parameters.ContainsKey("Path") && !dataInfo.Parameters.ContainsKey("path"))
					{
						dataInfo.Parameters["path"] = dataInfo.Parameters["Path"];
						dataInfo.Parameters.Remove("Path");
					}
				}

				result.DestinationInfo = new DestinationShortDataInfo() {DestinationId = dataInfo.DestinationInfo.DestinationId, DestinationName = dataInfo.DestinationInfo.DestinationName, DestinationType = dataInfo.DestinationInfo.DestinationType};

				// The null-conditional sends a missing JobDestinationInfo, or one without a
				// Configuration, to the overload that takes no job configuration.
				IConfiguration destinationConfiguration = dataInfo.JobDestinationInfo?.Configuration != null
					? dataInfo.DestinationInfo.ToConfiguration(dataInfo.JobDestinationInfo.Configuration, true)
					: dataInfo.DestinationInfo.ToConfiguration(true);


				// The destination is disposed once the test returns or throws.
				using ( IDestination destination = destinationConfiguration.CreateDestination() )
				{
					ITest destinationTest = destination.Test;

					// The test needs a JobContext, so a SqlJob is built around a JobInfo whose
					// only destination is the configuration under test.
					JobInfo jobInfo = new JobInfo
					{
						Destinations = new ObservableCollection<JobDestinationData> {new JobDestinationData { Configuration = destinationConfiguration } }
					};

					var pseudoJob = new SqlJob(jobInfo);

					TestResult testResult = destinationTest.Run(dataInfo.Parameters, pseudoJob.JobContext);

					result.Error = testResult.Exception;
					result.Message = testResult.Message;
					result.ResponseData = testResult.Data;

					// Any status other than Success gives false, but the test's exception, message
					// and data are still returned.
					result.IsSuccess = testResult.Status == TestStatus.Success;
				}
			}
			catch ( Exception ex )
			{
				result.IsSuccess = false;
				result.Error = ex;
				result.Message = ex.GetFullMessage();

				new SystemEventLog(true).WriteError(1, String.Format(Strings.Ws_DestinationTestErrorMessage, dataInfo.DestinationInfo.DestinationName) + Environment.NewLine + ex.GetFullMessage(), ex.StackTrace);
			}

			return result;
		}

		/// <summary>
		/// Round-trips the data through a configuration and back using one XDataSerializer created
		/// with true and disposed afterwards. The returned instance is new, not the argument.
		/// </summary>
		public static DestinationDataInfo EncryptData(this DestinationDataInfo dataInfo)
		{
			DestinationDataInfo encriptedDataInfo;

			using (var dataSerializer = new XDataSerializer(true))
			{
				encriptedDataInfo = dataInfo.ToConfiguration(dataSerializer).ToDataInfo(dataSerializer);
			}

			return encriptedDataInfo;
		}
	}
}
