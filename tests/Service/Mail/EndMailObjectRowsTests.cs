using System;
using System.IO;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Log.Trace;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Email;
using Xunit;

namespace DorneDex.Tests.Service.Mail
{
	/// <summary>
	/// A run's end mail as the service makes it (EmailContentFactory.CreateJobReportEmailContent, from
	/// the run's record in the routines database): its object table has a row per object with its
	/// name, size and result.
	/// </summary>
	[Collection("SettingsDatabase")]
	public class EndMailObjectRowsTests : IDisposable
	{
		/// <summary>
		/// The SettingsDatabase collection keeps xUnit from running this class alongside other
		/// classes that use the same settings database folder.
		/// </summary>
		private readonly global::Tests.SettingsDatabaseFolder _settings = new global::Tests.SettingsDatabaseFolder("endmail");
		private readonly ServiceContext _context = new ServiceContext(new Tortevik.Net.DorneDex.Service.DorneDexService(), null);

		public void Dispose()
		{
			_settings.Dispose();
		}

		[Fact]
		public void EachObjectsRow_ShowsItsNameSizeAndResult()
		{
			using (var db = new ContextDatabaseHandler(new ContextHandler(null, () => null))) // not told to the service's channels
				db.Destinations.SaveDestination(new DestinationDataInfo { DestinationId = new DestinationId(0), DestinationType = DestinationType.Folder, DestinationName = "store", DestinationVersion = 1, DestinationSettings = "<FolderConfiguration Path=\"/store\" />", AccessInfo = string.Empty });
			long run;
			using (var db = new RoutinesDatabaseHandler(_context.Handler))
			{
				run = db.TraceBeginJob(new JobBeginInfo { JobId = new JobId(1), BackupKey = "k", BackupType = 'F', BeginAt = DateTime.UtcNow });
				// "shop" gets a result record and an object record with sizes. "gone" gets only a
				// failed result, so its size cell is expected to stay empty.
				db.TraceBackupObjectResult(new BackupObjectResultInfo { LocalBackupId = run, ObjectName = "shop", IsSuccess = true });
				// The row shows ArchiveSize, not Size: 2048 bytes / 1024 = "2 KB". The 4096 never
				// appears.
				db.TraceBackupObject(new BackupObjectInfo { LocalBackupId = run, DestinationId = new DestinationId(1), ObjectName = "shop", IsSuccess = true, Size = 4096, ArchiveSize = 2048 });
				db.TraceBackupObjectResult(new BackupObjectResultInfo { LocalBackupId = run, ObjectName = "gone", IsSuccess = false });
				db.TraceEndJob(new JobEndInfo { LocalBackupId = run, IsSuccess = false, Status = BackupStatus.Failed, EndAt = DateTime.UtcNow, JobName = "Nightly" });
			}

			// The handler above has been disposed by now, so the body is built only from what the
			// run left in the routines database.
			var body = EmailContentFactory.CreateJobReportEmailContent(run, new[] { "me@localhost" }, _context, null, false, JobType.Backup, "Nightly").Body;

			Assert.Contains("<tr><td>shop</td><td>2 KB</td><td>Success</td></tr>", body);
			Assert.Contains("<tr><td>gone</td><td></td><td>Failed</td></tr>", body);
		}
	}
}
