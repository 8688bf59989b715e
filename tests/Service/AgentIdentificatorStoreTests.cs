using System;
using System.IO;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Storage;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The agent's identity as the service keeps it between starts: none stored means the service
	/// starts unregistered (DorneDexService catches the failed Load).
	/// </summary>
	[Collection("SettingsStorage")]
	public class AgentIdentificatorStoreTests : IDisposable
	{
		/// <summary>
		/// A new folder for each test instance means nothing is stored when the test starts.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "svc-agent-" + Guid.NewGuid().ToString("N"));
		private readonly string _previous;

		public AgentIdentificatorStoreTests()
		{
			_previous = SettingsStorage.DefaultRootPath;
			// DefaultRootPath is static. The SettingsStorage collection keeps tests that set it
			// from running side by side.
			SettingsStorage.DefaultRootPath = _folder;
		}

		public void Dispose()
		{
			SettingsStorage.DefaultRootPath = _previous;
			// The check covers a test that ends before anything was written.
			if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
		}

		[Fact]
		public void NoneStored_LoadFails_ThenASavedIdentityComesBack()
		{
			Assert.Throws<InvalidOperationException>(() => AgentIdentificator.Load());

			var saved = new AgentIdentificator { AgentGuid = Guid.NewGuid(), AgentId = 12, AgentKey = "key-1", AgentName = "agent", IsSystemName = true, IsActive = true };
			saved.Save();
			var loaded = AgentIdentificator.Load();
			// ToString is compared as a summary of the whole saved identity.
			Assert.Equal(saved.ToString(), loaded.ToString());
			Assert.Equal("key-1", loaded.AgentKey);
			Assert.True(loaded.IsSystemName);

			// Saving an unregistered identity replaces the stored one.
			AgentIdentificator.CreateUnregistered().Save();
			Assert.True(AgentIdentificator.Load().IsUnregistered);
		}
	}
}
