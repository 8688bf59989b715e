using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Net.Tortevik.DorneDex.Defs.ApplicationLanguage;
using Net.Tortevik.DorneDex.Defs.Storage;
using NLog;
using Xunit;

namespace Tests.Defs
{
	/// <summary>
	/// DefaultRootPath is static, so tests that set it share a collection and do not run in
	/// parallel.
	/// </summary>
	[Collection("SettingsStorage")]
	public class ApplicationLanguageSettingsTests : IDisposable
	{
		/// <summary>
		/// Each test gets its own folder, so no stored language carries over from another test.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "fd-settings-" + Guid.NewGuid().ToString("N"));
		private readonly CultureInfo _savedCulture = Thread.CurrentThread.CurrentUICulture;

		public ApplicationLanguageSettingsTests()
		{
			SettingsStorage.DefaultRootPath = _root;
		}

		public void Dispose()
		{
			// Reset here, or the static root and the thread's culture leak into later tests.
			SettingsStorage.DefaultRootPath = null;
			Thread.CurrentThread.CurrentUICulture = _savedCulture;
			CultureInfo.DefaultThreadCurrentUICulture = null;
			if (Directory.Exists(_root))
				Directory.Delete(_root, true);
		}

		/// <summary>
		/// The choice is stored trimmed, and "" is stored as "en". An unknown culture is still
		/// stored, but the UI culture stays invariant, whose Name is "".
		/// </summary>
		[Theory]
		[InlineData(" de ", "de", "de")]
		[InlineData("", "en", "en")]
		[InlineData("xx-not-a-culture", "xx-not-a-culture", null)]
		public void SaveAndApplyLanguage_StoresTheChoiceUnderClientAndAppliesAKnownCulture(string chosen, string stored, string applied)
		{
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

			ApplicationLanguageSettings.SaveAndApplyLanguage(LogManager.GetCurrentClassLogger(), "test", chosen);

			Assert.Equal(stored, ApplicationLanguageSettings.GetLanguageOrDefault());
			Assert.Equal(applied ?? "", Thread.CurrentThread.CurrentUICulture.Name);
			Assert.True(new SettingsStorage().GetNode("Client").IsValueExists("Language"));
		}

		[Fact]
		public void GetLanguageOrDefault_WithNothingStored_IsEnglish()
		{
			Assert.Equal("en", ApplicationLanguageSettings.GetLanguageOrDefault());
		}
	}
}
