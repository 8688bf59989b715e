using System;
using System.Configuration;
using System.IO;
using NLog;

namespace DorneDex.App.Config.Tools
{
	/// <summary>
	/// The app's user settings file (Properties.Settings): read with a fallback, and reset when
	/// the file is damaged, so a bad file does not fail every start.
	/// </summary>
	public static class ConfigurationTools
	{
		/// <summary>
		/// Opens the user settings once at start; a damaged file is deleted (the defaults apply).
		/// </summary>
		public static void ValidateLocalSettings()
		{
			try
			{
				ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
			}
			catch (ConfigurationErrorsException ex)
			{
				Log.Warn(ex, "{0}. The user settings are damaged. Deleting them.", nameof(ValidateLocalSettings));
				DeleteFile(ex.Filename ?? (ex.InnerException as ConfigurationErrorsException)?.Filename);
			}
		}

		/// <summary>
		/// A setting's value, or the default when it can't be read.
		/// </summary>
		public static T TryGetValue<TSettings, T>(Func<TSettings, T> getValue, TSettings settings, T defaultValue)
			where TSettings : ApplicationSettingsBase
		{
			try
			{
				return getValue(settings);
			}
			catch (Exception ex)
			{
				Log.Warn(ex, nameof(TryGetValue));
				return defaultValue;
			}
		}

		/// <summary>
		/// Deletes the damaged settings file named by the error and reloads the defaults.
		/// </summary>
		public static void ResetConfiguration(ApplicationSettingsBase settings, ConfigurationErrorsException error)
		{
			DeleteFile(error?.Filename ?? (error?.InnerException as ConfigurationErrorsException)?.Filename);
			try
			{
				settings?.Reload();
			}
			catch (Exception ex)
			{
				Log.Warn(ex, nameof(ResetConfiguration));
			}
		}

		private static void DeleteFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
				return;
			try
			{
				File.Delete(fileName);
			}
			catch (Exception ex)
			{
				Log.Warn(ex, "{0}. FileName: \"{1}\".", nameof(DeleteFile), fileName);
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
