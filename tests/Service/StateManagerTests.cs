using System;
using System.Collections.Generic;
using System.IO;
using Tortevik.Net.DorneDex.Service.State;
using Tortevik.Net.DorneDex.Service.State.States;
using Xunit;

namespace DorneDex.Tests.Service
{
	public class StateManagerTests : IDisposable
	{
		/// <summary>
		/// A folder unique to each test instance keeps the state files of parallel tests apart, and
		/// Dispose deletes it with its contents.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "svc-states-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
		}

		private StateManager<T> Manager<T>() where T : BaseState => new StateManager<T>(Path.Combine(_folder, typeof(T).Name + ".xml"));

		[Fact]
		public void NoStateUntilTheFirstEdit_ThenTheStateIsKeptAcrossManagers()
		{
			var manager = Manager<MaintenanceState>();
			Assert.Null(manager.StateObject);

			var date = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
			manager.EditState(state =>
			{
				Assert.Null(state);
				return new MaintenanceState { NeedMaintenanceDate = date, PrevMaintenanceDuration = TimeSpan.FromMinutes(3) };
			});

			var reloaded = Manager<MaintenanceState>().StateObject;
			// A second manager over the same file reads what the first saved. The date is compared
			// in UTC whatever kind it loads with.
			Assert.Equal(date, reloaded.NeedMaintenanceDate.Value.ToUniversalTime());
			Assert.Equal(TimeSpan.FromMinutes(3), reloaded.PrevMaintenanceDuration);
		}

		[Fact]
		public void StateChangedNamesOnlyTheChangedProperties()
		{
			var manager = Manager<PrinoraAgentSettingsState>();
			manager.EditState(state => new PrinoraAgentSettingsState());
			var changed = new List<string>();
			// The handler is subscribed only after the first edit, so creating the state is not
			// recorded.
			manager.StateChanged += (sender, args) => changed.Add(args.PropertyName);

			// Edited in place and as a new object: both report the change once.
			manager.EditState(state => { state.IsActiveUploadStatistic = false; return state; });
			Assert.Equal(new[] { nameof(PrinoraAgentSettingsState.IsActiveUploadStatistic) }, changed);

			changed.Clear();
			manager.EditState(state => new PrinoraAgentSettingsState { IsActiveUploadStatistic = false, IsTraceUploadSpeed = true });
			Assert.Equal(new[] { nameof(PrinoraAgentSettingsState.IsTraceUploadSpeed) }, changed);

			changed.Clear();
			// Returning the state unchanged raises no event.
			manager.EditState(state => state);
			Assert.Empty(changed);
		}

		[Fact]
		public void LazyUpdateContainersAreKeptOncePerAuthenticationAndServerType()
		{
			var manager = new ServerAuthStateManager(Path.Combine(_folder, "ServerAuthState.xml"));
			Assert.Null(manager.IsContainer(5, Tortevik.SqlServerMeta.ServerType.MySqlServer));

			manager.EditState(state => { state.LazyUpdateAuthContainers.Add(new ServerAuthState.ServerAuthContainer { Id = 5, Type = Tortevik.SqlServerMeta.ServerType.MySqlServer }); return state; });

			var reloaded = new ServerAuthStateManager(manager.FilePath);
			Assert.NotNull(reloaded.IsContainer(5, Tortevik.SqlServerMeta.ServerType.MySqlServer));
			// The same Id under another server type is a different container.
			Assert.Null(reloaded.IsContainer(5, Tortevik.SqlServerMeta.ServerType.PostgreSql));
		}

		[Fact]
		public void ADamagedFileCountsAsNoState()
		{
			Directory.CreateDirectory(_folder);
			// The XML is cut off, so loading must give no state rather than throw.
			File.WriteAllText(Path.Combine(_folder, nameof(MaintenanceState) + ".xml"), "<MaintenanceState PrevMaintenanceDuration=");
			Assert.Null(Manager<MaintenanceState>().StateObject);
		}
	}
}
