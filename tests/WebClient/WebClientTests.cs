using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using DorneDex.Stubs.WebService;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using Xunit;
using Account = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using ClientTrace = Net.Tortevik.DorneDex.Web.Client.ClientTrace;
using Connection = Net.Tortevik.DorneDex.Web.Client.Connection;
using JobTrace = Net.Tortevik.DorneDex.Web.Client.JobTrace;

namespace Tests.WebClient
{
	/// <summary>
	/// The web client's calls, through the clients ServiceProvider makes, against the stand-in of
	/// the product's web service on loopback.
	/// </summary>
	public class WebClientTests : IDisposable
	{
		private readonly WebServiceStandIn _service;

		public WebClientTests()
		{
			_service = new WebServiceStandIn().Start();
			ServiceProvider.ServiceAddress = _service.BaseAddress;
		}

		public void Dispose()
		{
			ServiceProvider.ServiceAddress = null;
			_service.Dispose();
		}

		[Fact]
		public void RegisterAnonymousAgent_ReturnsTheNewAgent()
		{
			var client = ServiceProvider.CreatePrinoraAccountClient();
			var info = client.RegisterAnonymousAgent(new Account.AgentRegistrationInfo { AgentName = "backup-host" });
			client.Close();

			Assert.Equal("backup-host", info.AgentName);
			Assert.True(info.AgentId > 0);
			Assert.False(string.IsNullOrEmpty(info.AgentKey));
			var request = Assert.Single(_service.Requests);
			Assert.Equal("PrinoraAccount", request.Service);
			Assert.Equal("RegisterAnonymousAgent", request.Operation);
		}

		[Fact]
		public void LicenceRequests_AreRefused()
		{
			var client = ServiceProvider.CreatePrinoraAccountClient();

			// Both licence operations must come back as faults, not as empty results.
			Assert.Throws<FaultException>(() => client.ActivateLicenseKey(new Account.LicenseRequestDataInfo { LicenseKey = "ANY-KEY" }));
			Assert.Throws<FaultException>(() => client.GetLicense(new Account.GetLicenseRequestDataInfo()));
			client.Abort();
		}

		[Fact]
		public void JobTrace_PostsTheRunAndItsLog()
		{
			var client = ServiceProvider.CreateJobTraceClient();
			var run = client.BeginJob("agent", new JobTrace.JobBeginInfo { BackupKey = "run-1", JobId = 7, BeginAt = DateTime.UtcNow });
			var ids = client.TraceBackupLogs("agent", new[]
			{
				new JobTrace.BackupLogInfo { BackupId = run.BackupId, ActionType = "BackupStarted", Severity = JobTrace.Severity.Info },
				new JobTrace.BackupLogInfo { BackupId = run.BackupId, ActionType = "BackupFailed", Severity = JobTrace.Severity.Error }
			});
			var end = client.EndJob("agent", new JobTrace.JobEndInfo { BackupKey = "run-1", BackupId = run.BackupId, Status = JobTrace.BackupStatus.Failed });
			client.Close();

			Assert.Equal("run-1", run.BackupKey);
			// Each posted log entry must get its own id: two entries give two distinct ids.
			Assert.Equal(2, ids.Distinct().Count());
			// The end status goes through ToServiceData and back through ToWebData, so both
			// mappings are checked together.
			Assert.Equal(JobTrace.JobEndStatusResult.Success, end.ToServiceData().StatusResult.ToWebData());
			var posted = _service.Requests.Single(x => x.Operation == "TraceBackupLogs");
			Assert.Contains("BackupFailed", posted.Body.Value);
		}

		[Fact]
		public void ListenerClient_ChecksThroughTheQuickListenerAndConfirmsThroughTheListener()
		{
			var listener = new Connection.ListenerClient();
			var sessionId = Guid.NewGuid();

			var result = listener.Check("agent", "tag-1", sessionId);
			listener.ConfirmCheck("agent", result);

			Assert.False(result.HasMessages);
			Assert.Equal("tag-1", result.RequestTag);
			// The order matters: Check goes to QuickListener first, then ConfirmCheck goes to
			// Listener with the result Check returned.
			Assert.Equal(new[] { "QuickListener/Check3", "Listener/ConfirmCheck" },
				_service.Requests.Select(x => x.Service + "/" + x.Operation).ToArray());
			Assert.Equal(sessionId.ToString(), _service.Requests[0].Value("sessionId"));
		}

		[Theory]
		[InlineData(EventLogEntryType.Error, ClientTrace.WinEventLogEntryType.Error)]
		[InlineData(EventLogEntryType.Warning, ClientTrace.WinEventLogEntryType.Warning)]
		[InlineData(EventLogEntryType.Information, ClientTrace.WinEventLogEntryType.Information)]
		[InlineData(EventLogEntryType.SuccessAudit, ClientTrace.WinEventLogEntryType.SuccessAudit)]
		[InlineData(EventLogEntryType.FailureAudit, ClientTrace.WinEventLogEntryType.FailureAudit)]
		[InlineData((EventLogEntryType)3, ClientTrace.WinEventLogEntryType.Unknown)]
		public void ClientTrace_PostsTheEventWithItsEntryType(EventLogEntryType entryType, ClientTrace.WinEventLogEntryType expected)
		{
			var client = ServiceProvider.CreateClientTraceClient();
			client.TraceEvent("agent", new ClientTrace.WinEventLogRecord { EventId = 4001, LogEntryType = entryType.ToWebData(), Message = "posted" });
			client.Close();

			var request = Assert.Single(_service.Requests);
			Assert.Equal("TraceEvent", request.Operation);
			// The entry type is posted as its enum name, not as its number.
			Assert.Equal(expected.ToString(), request.Value("LogEntryType"));
		}
	}
}
