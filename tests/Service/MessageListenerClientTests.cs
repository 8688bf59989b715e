using System;
using System.IO;
using Net.Tortevik.DorneDex.Defs.Model;
using Tortevik.Net.DorneDex.Service.Client.Connection;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Settings;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The service's poll for messages from the web service, as the agent's identificator changes.
	/// </summary>
	[Collection("SettingsDatabase")]
	public class MessageListenerClientTests : IDisposable
	{
		private readonly global::Tests.SettingsDatabaseFolder _settings = new global::Tests.SettingsDatabaseFolder("listener");

		private sealed class Listener : MessageListenerClient
		{
			/// <summary>
			/// Exposes the base class's Worker so the test can see whether a poll is running.
			/// </summary>
			public Listener(ServiceContext context, AgentIdentificator identificator) : base(context, identificator, 60000)
			{
			}

			/// <summary>
			/// A null Worker counts as not polling.
			/// </summary>
			public bool IsPolling => Worker?.IsBusy == true;
		}

		public MessageListenerClientTests()
		{
			// ServiceSettings is static: point it at this test's folder and reset it, so no values
			// from another test carry over.
			ServiceSettings.FilePath = Path.Combine(_settings.Path, "ServiceSettings.xml");
			ServiceSettings.Reset();
		}

		public void Dispose()
		{
			// Undone on dispose, so later tests never read this folder.
			ServiceSettings.FilePath = null;
			ServiceSettings.Reset();
			_settings.Dispose();
		}

		[Fact]
		public void ANewIdentificatorWhileListening_KeepsPolling()
		{
			var context = new ServiceContext(new Tortevik.Net.DorneDex.Service.DorneDexService(), null);
			var listener = new Listener(context, new AgentIdentificator(1, "key-1", null, "agent", true));
			listener.StartListing();
			try
			{
				// The identificator is swapped after listening has started. Listening and polling
				// are expected to carry on.
				listener.Identificator = new AgentIdentificator(2, "key-2", null, "agent", true);

				Assert.True(listener.IsActive);
				Assert.True(listener.IsPolling);
			}
			finally
			{
				// In finally, so the worker never outlives the test when an assert fails.
				listener.CancelListing();
			}
		}
	}
}
