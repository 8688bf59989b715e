/*
 * Finds the product version of a named file beside the entry assembly and returns it as a Version.
 * It falls back to the entry assembly's own file, gives three parts by default or four with the
 * revision, and logs any failure before rethrowing it.
 */
using System;
using System.IO;
using System.Reflection;
using NLog;

namespace Net.Tortevik.DorneDex.Tools.VersionUtils
{
	public static class VersionHelper
	{
		#region Public methods

		public static Version GetAppVersion(string mainAppFileName, bool withRevision = false)
		{
			var logger = Log;
			logger.Debug("{0}. Begin. MainAppFileName: \"{1}\"; WithRevision: \"{2}\".", nameof(GetAppVersion), mainAppFileName, withRevision);

			Version appVersion;

			try
			{
				var appDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
				var mainAppFilePath = Path.Combine(appDir ?? string.Empty, mainAppFileName);

				// If the directory is unknown or the named file is not there, the version is read
				// from the entry assembly itself.
				if (String.IsNullOrEmpty(appDir) || !File.Exists(mainAppFilePath))
					mainAppFilePath = Assembly.GetEntryAssembly().Location;

				logger.Debug("{0}. MainAppFilePath: \"{1}\".", nameof(GetAppVersion), mainAppFilePath);

				var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(mainAppFilePath);

				logger.Debug("{0}. AppVersion: \"{1}\".", nameof(GetAppVersion), fileVersionInfo);

				appVersion = !withRevision
								 ? new Version(fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductBuildPart)
								 : new Version(fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductBuildPart, fileVersionInfo.ProductPrivatePart);
			}
			catch (Exception ex)
			{
				logger.Error(ex, nameof(GetAppVersion));
				// The bare throw keeps the original stack trace after logging.
				throw;
			}

			logger.Debug("{0}. Return: \"{1}\".", nameof(GetAppVersion), appVersion);
			return appVersion;
		}

		#endregion

		#region Auxiliary methods

		private static Logger Log => LogManager.GetCurrentClassLogger();

		#endregion
	}
}
