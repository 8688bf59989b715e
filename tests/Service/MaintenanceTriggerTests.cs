using System;
using System.IO;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Trace;
using Tortevik.Net.DorneDex.Service.Context;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The routines database's maintenance as the service keeps it: a run deleted from the history
	/// raises the need (ContextHandler.NeedMaintenanse, which ScheduleService records in the
	/// MaintenanceState), and the next pass of MaintenanceAppDbService carries it out.
	/// </summary>
	[Collection("SettingsDatabase")]
	public class MaintenanceTriggerTests : IDisposable
	{
		private readonly global::Tests.SettingsDatabaseFolder _settings = new global::Tests.SettingsDatabaseFolder("maintenance");
		private readonly ServiceContext _context = new ServiceContext(new Tortevik.Net.DorneDex.Service.DorneDexService(), null);

		public void Dispose()
		{
			File.Delete(_context.ServiceStates.MaintanenseState.FilePath);
			_settings.Dispose();
		}

		[Fact]
		public void DeletedRun_RaisesTheNeed_WhichTheNextPassCarriesOut()
		{
			var maintenance = _context.ScheduleService.MaintenanceAppDbSourceService;
			_context.ServiceStates.MaintanenseState.EditState(state => { if (state != null) state.NeedMaintenanceDate = null; return state; });
			using (var db = new RoutinesDatabaseHandler(_context.Handler))
			{
				var id = db.TraceBeginJob(new JobBeginInfo { JobId = new JobId(3), BackupKey = "k", BackupType = 'F', BeginAt = DateTime.UtcNow });
				db.CleanBackupRecord(id);
			}

			Assert.NotNull(_context.ServiceStates.MaintanenseState.StateObject?.NeedMaintenanceDate);

			maintenance.Action();

			Assert.Null(_context.ServiceStates.MaintanenseState.StateObject.NeedMaintenanceDate);
		}
	}
}
