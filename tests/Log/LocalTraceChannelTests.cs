using System;
using System.Collections.Generic;
using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Xunit;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using JobShortInfo = Net.Tortevik.DorneDex.Log.Job.JobShortInfo;
using LocalChannels = Net.Tortevik.DorneDex.Log.Communication.LocalChannels;

namespace Tests.Log
{
	/// <summary>
	/// The jobs and the command line reach the service's backup log and client trace over the
	/// local channels of LocalChannels; here the service end is a small host on the same address.
	/// </summary>
	public class LocalTraceChannelTests
	{
		public LocalTraceChannelTests()
		{
			// Fresh ports keep each test's hosts from clashing with those of earlier tests.
			global::Tests.LocalPorts.UseFreshPorts();
		}

		/// <summary>
		/// A ServiceHost built around an instance needs InstanceContextMode.Single, and the test
		/// then reads the same object the calls reach.
		/// </summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
		private class BackupLogHost : IBackupLog
		{
			public BackupObjectInfo GetBackupObjectInfo(long backupObjectId) => new BackupObjectInfo
			{
				BackupObjectId = backupObjectId, JobId = new JobId(5, 905), DestinationId = new DestinationId(3, 70),
				ObjectName = "shop", IsSuccess = true
			};

			/// <summary>
			/// The tests call only GetBackupObjectInfo, so every other member throws.
			/// </summary>
			public JobShortInfo GetBackupJobInfo(long backupObjectId) => throw new NotSupportedException();
			public BackupObjectInfo[] GetBackupsForRestore(long backupObjectId) => throw new NotSupportedException();
			public BackupInfo[] GetBackupsForRestoreEx(long backupObjectId, DestinationId destinationId) => throw new NotSupportedException();
			public BackupObjectInfo[] GetBackupsForCleanup(CleanupInfo cleanupInfo) => throw new NotSupportedException();
			public void DeleteBackupFiles(long backupObjectId) => throw new NotSupportedException();
			public void DeleteBackupFilesList(BackupObjectInfo[] backupObjectIds) => throw new NotSupportedException();
			public JobDestinationDataInfo GetJobDestinationData(int jobId, int destinationId) => throw new NotSupportedException();
			public void SetJobDestinationData(int jobId, int destinationId, JobDestinationDataInfo jobDestinationData) => throw new NotSupportedException();
		}

		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
		private class ClientTraceHost : IClientTrace
		{
			public readonly List<WindowsEventLogRecord> Records = new List<WindowsEventLogRecord>();

			public void Trace(WindowsEventLogRecord logRecord) => Records.Add(logRecord);
			public DataMessageRef SendMessage(DataMessage message) => throw new NotSupportedException();
			public DataMessage GetMessage(DataMessageRef messageRef) => throw new NotSupportedException();
			public MessageCancelResult CancelMessage(DataMessageRef messageRef, bool cancelProcess) => throw new NotSupportedException();
			public void SetRequestParameters(RequestParameters requestParameters) => throw new NotSupportedException();
		}

		private static ServiceHost Open<T>(object service, string location, string endpoint)
		{
			var host = new ServiceHost(service, new Uri(location));
			// The host listens on the product's own location and endpoint, where the local
			// channels connect.
			host.AddServiceEndpoint(typeof(T), BindingDefs.DefaultNamedPipeBinding, endpoint);
			host.Open();
			return host;
		}

		[Fact]
		public void BackupObject_AsTheCommandLineReadsIt_KeepsItsJobAndDestinationIds()
		{
			var info = ProductProvider.CommunicationInfo;
			var host = Open<IBackupLog>(new BackupLogHost(), info.BackupLogServiceLocation, info.BackupLogServiceEndpoint);
			try
			{
				// The channel itself: WcfExtensions.UsingF, which the command line wraps it in, ends every
				// call with the product's signature check, which assemblies built here do not pass.
				var factory = LocalChannels.CreateBackupLogChannelFactory();
				var objectInfo = factory.CreateChannel().GetBackupObjectInfo(12);
				// The factory is closed before the asserts, and the host only in finally.
				factory.Close();

				Assert.Equal(12, objectInfo.BackupObjectId);
				Assert.Equal((5, 905), (objectInfo.JobId.LocalId, objectInfo.JobId.GlobalId));
				// This equals DestinationId(3, 0) although GlobalId is 70, so that equality leaves
				// GlobalId out; the next line checks it on its own.
				Assert.Equal(new DestinationId(3, 0), objectInfo.DestinationId);
				Assert.Equal(70, objectInfo.DestinationId.GlobalId);
			}
			finally
			{
				host.Close();
			}
		}

		[Fact]
		public void SystemEvent_IsTracedToTheServiceWithItsParameters()
		{
			var info = ProductProvider.CommunicationInfo;
			var service = new ClientTraceHost();
			var host = Open<IClientTrace>(service, info.ClientTraceServiceLocation, info.ClientTraceServiceEndpoint);
			try
			{
				// Write hands the record over the client trace channel; the signature check that ends the
				// call afterwards only reaches Write's own error log.
				var eventLog = new SystemEventLog { WriteToLocalEventLog = false, IsVisibleOnDashboard = true };
				eventLog.WriteWarning(1201, "Backup folder is almost full", new LogParameter("Folder", "/backups"));

				// The record is already in the list once the call returns.
				var record = Assert.Single(service.Records);
				Assert.Equal((1201, "Backup folder is almost full", true), (record.EventId, record.Message, record.Visible));
				Assert.Equal(Net.Tortevik.DorneDex.Defs.Model.WinEventLogEntryType.Warning, record.LogEntryType);
				Assert.Equal("/backups", Assert.Single(record.Parameters).Value);
			}
			finally
			{
				host.Close();
			}
		}
	}
}
