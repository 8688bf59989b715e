/*
 * Converts restore-trace data between the local log types and the web client types, in both
 * directions. Outgoing begin, progress and end reports become web objects through the ToWebData
 * overloads. These overloads call each other to convert nested backup lists and statuses. Incoming
 * run parameters, restore records and item records come back through ToLocalData. Each method
 * builds a new object and copies fields one by one. Nullable statuses and null backup lists are
 * left unset rather than converted.
 */
using System;
using System.Linq;
using Net.Tortevik.DorneDex.Log.Restore;
using Tortevik.Net.DorneDex.Service.Trace.Ext;
using Client = Net.Tortevik.Client;
using Log = Net.Tortevik.DorneDex.Log;
using Web = Net.Tortevik.DorneDex.Web;

namespace Tortevik.Net.DorneDex.Service.Restore.Ext
{
	public static class ClientExt
	{
		#region Start

		/// <summary>
		/// The credentials id is optional, and a null id gives a null JobCredentialsId. beginInfo
		/// itself must not be null, since its fields are read directly.
		/// </summary>
		public static Web.Client.RestoreTrace.RestoreBeginInfo ToWebData(this RestoreBeginInfo beginInfo, global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobCredentialsId id)
		{
			var reqData = new Web.Client.RestoreTrace.RestoreBeginInfo
			{
				JobCredentialsId = id?.GlobalId
				, BackupObjectId = beginInfo.BackupObjectId
				, ConnectionInfo = beginInfo.ConnectionInfo
				, ObjectName = beginInfo.ObjectName
				, StartTime = beginInfo.StartTime
				, Message = beginInfo.Message
				, MessageId = beginInfo.MessageId
			};

			// Status is nullable here, so the web status is set only when a value exists;
			// otherwise the web object keeps its default.
			if (beginInfo.Status != null)
				reqData.Status = beginInfo.Status.Value.ToWebData();

			// Each backup entry goes through the RestoreBackupInfo overload below, which throws
			// for a backup status it does not map, failing the whole conversion.
			if (beginInfo.Backups != null)
				reqData.Backups = beginInfo.Backups.Select(x => x.ToWebData()).ToArray();

			return reqData;
		}

		public static Web.Client.RestoreTrace.RestoreBackupInfo ToWebData(this RestoreBackupInfo info)
		{
			var data = new Web.Client.RestoreTrace.RestoreBackupInfo
			{
				BackupObjectId = info.BackupObjectId
				, DownloadId = info.DownloadId
				, Message = info.Message
			};

			if (info.Status != null)
				data.Status = info.Status.Value.ToWebData();

			return data;
		}

		/// <summary>
		/// Only RestoreId is carried over; any other fields of the web run parameters are not
		/// copied.
		/// </summary>
		public static RestoreRunParameters ToLocalData(this Web.Client.RestoreTrace.RestoreRunParameters runParameters)
		{
			var reqData = new RestoreRunParameters
			{
				RestoreId = runParameters.RestoreId,
			};
			return reqData;
		}

		#endregion

		#region Progress

		public static Web.Client.RestoreTrace.RestoreProgressInfo ToWebData(this RestoreProgressInfo progressInfo)
		{
			var reqData = new Web.Client.RestoreTrace.RestoreProgressInfo
			{
				RestoreId = progressInfo.RestoreId
				, BackupObjectId = progressInfo.BackupObjectId
				, EndTime = progressInfo.EndTime
				, Message = progressInfo.Message
			};

			if (progressInfo.Status != null)
				reqData.Status = progressInfo.Status.Value.ToWebData();

			if (progressInfo.Backups != null)
				reqData.Backups = progressInfo.Backups.Select(x => x.ToWebData()).ToArray();

			return reqData;
		}

		#endregion

		#region End

		/// <summary>
		/// Unlike the begin and progress data, the end status is not nullable, so it is always
		/// converted inside the initializer.
		/// </summary>
		public static Web.Client.RestoreTrace.RestoreEndInfo ToWebData(this RestoreEndInfo endInfo)
		{
			var reqData = new Web.Client.RestoreTrace.RestoreEndInfo
			{
				RestoreId = endInfo.RestoreId
				, BackupObjectId = endInfo.BackupObjectId
				, EndTime = endInfo.EndTime
				, Message = endInfo.Message
				, Status = endInfo.Status.ToWebData()
			};

			if (endInfo.Backups != null)
				reqData.Backups = endInfo.Backups.Select(x => x.ToWebData()).ToArray();

			return reqData;
		}

		#endregion

		#region Enums

		/// <summary>
		/// The cast keeps the underlying numeric value, not the member name, so the local and web
		/// RestoreStatus enums must give each member the same number; a value with no matching
		/// member passes through unchanged instead of failing.
		/// </summary>
		public static Web.Client.RestoreTrace.RestoreStatus ToWebData(this RestoreStatus status)
		{
			return (Web.Client.RestoreTrace.RestoreStatus)status;
		}

		/// <summary>
		/// Same numeric cast in the other direction, with the same requirement that both enums
		/// number their members alike.
		/// </summary>
		public static RestoreStatus ToLocalData(this Web.Client.RestoreTrace.RestoreStatus status)
		{
			return (RestoreStatus) status;
		}

		/// <summary>
		/// Maps member by member by name, so the two enums may number their members differently;
		/// any value other than the four listed throws InvalidOperationException.
		/// </summary>
		public static Web.Client.RestoreTrace.RestoreBackupStatus ToWebData(this RestoreBackupStatus status)
		{
			switch (status)
			{
				case RestoreBackupStatus.Created: return Web.Client.RestoreTrace.RestoreBackupStatus.Created;
				case RestoreBackupStatus.Downloading: return Web.Client.RestoreTrace.RestoreBackupStatus.Downloading;
				case RestoreBackupStatus.Downloaded: return Web.Client.RestoreTrace.RestoreBackupStatus.Downloaded;
				case RestoreBackupStatus.Failed: return Web.Client.RestoreTrace.RestoreBackupStatus.Failed;
				default: throw new InvalidOperationException($@"Cannot convert {status} restore backup status to web data");
			}
		}

		#endregion

		#region RestoreInfo

		public static RestoreInfo ToLocalData(this Web.Client.RestoreTrace.RestoreInfo restoreInfo)
		{
			var localData = new RestoreInfo
			{
				RestoreId = restoreInfo.RestoreId,
				AgentId = restoreInfo.AgentId,
				BackupObjectId = restoreInfo.BackupObjectId,
				ObjectName = restoreInfo.ObjectName,
				Status = restoreInfo.Status.ToLocalData(),
				StartTime = restoreInfo.StartTime,
				EndTime = restoreInfo.EndTime,
				MessageId = restoreInfo.MessageId,
				Message = restoreInfo.Message,
				LastRequestAt = restoreInfo.LastRequestAt,
				LastRequestAge = restoreInfo.LastRequestAge,
			};
			return localData;
		}
		public static RestoreItemInfo ToLocalData(this Web.Client.RestoreTrace.RestoreItemInfo info)
		{
			var localData = new RestoreItemInfo
			{
				RestoreId = info.RestoreId
				, BackupObjectId = info.BackupObjectId
				, MessageId = info.MessageId
				, RestoreStatus = info.RestoreStatus.ToLocalData()
				, StartTime = info.StartTime
				, EndTime = info.EndTime
				, Message = info.Message
			};
			return localData;
		}

		/// <summary>
		/// A null status list or a null time interval stays null in the web request; the interval
		/// is converted by the ToWebRestoreData extension from the trace namespace.
		/// </summary>
		public static Web.Client.RestoreTrace.RestoreListRequest ToWebData(this Log.Restore.RestoreListRequest request)
		{
			var webData = new Web.Client.RestoreTrace.RestoreListRequest
			{
				RestoreStatuses = request.RestoreStatuses?.Select(x => x.ToWebData()).ToArray(),
				StartTimeInterval = request.StartTimeInterval?.ToWebRestoreData(),
				Limit = request.Limit,
			};
			return webData;
		}

		public static Web.Client.RestoreTrace.RestoreItemRequest ToWebData(this Log.Restore.RestoreItemRequest request)
		{
			var webData = new Web.Client.RestoreTrace.RestoreItemRequest
			{
				RestoreId = request.RestoreId
			};
			return webData;
		}

		public static Web.Client.RestoreTrace.RestorePingInfo ToWebData(this RestorePingInfo info)
		{
			var webData = new Web.Client.RestoreTrace.RestorePingInfo
			{
				RestoreId = info.RestoreId,
				PingAt = info.PingAt
			};
			return webData;
		}

		#endregion
	}
}
