using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Net.Tortevik.PRINORA.Context.Model.AppOptions.Language
{
	/// <summary>
	/// The language of the app's windows: the code the user chose is kept in a file of the user's
	/// local application data; applying it sets the culture of the thread and of new threads.
	/// </summary>
	public static class LanguageCultureHelper
	{
		public const string DefaultLanguageCode = "en";

		/// <summary>The file that keeps the chosen code; a setting so that tests point it elsewhere.</summary>
		public static string SettingsFile { get; set; } = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorneDex", "Desktop", "language.txt");

		private static readonly string[] Codes = { "en", "de", "fr", "es", "it", "pt", "ru" };

		public static string ToCode(AppLanguage language)
		{
			var index = (int)language;
			return index >= 0 && index < Codes.Length ? Codes[index] : DefaultLanguageCode;
		}

		/// <summary>The language of a code ("de", "de-AT"); English for a code of no language of the app.</summary>
		public static AppLanguage FromCode(string code)
		{
			var neutral = (code ?? string.Empty).Split('-')[0].Trim().ToLowerInvariant();
			var index = System.Array.IndexOf(Codes, neutral);
			return index < 0 ? AppLanguage.English : (AppLanguage)index;
		}

		public static string GetSavedLanguageCode()
		{
			if (!File.Exists(SettingsFile))
			{
				return DefaultLanguageCode;
			}
			var code = File.ReadAllText(SettingsFile).Trim();
			return code.Length == 0 ? DefaultLanguageCode : code;
		}

		public static void SaveLanguageCode(string code)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
			File.WriteAllText(SettingsFile, code ?? DefaultLanguageCode);
		}

		/// <summary>Throws CultureNotFoundException for a code that names no culture.</summary>
		public static void ApplyLanguage(string code)
		{
			var culture = CultureInfo.GetCultureInfo(string.IsNullOrEmpty(code) ? DefaultLanguageCode : code);
			Thread.CurrentThread.CurrentUICulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;
		}
	}
}
