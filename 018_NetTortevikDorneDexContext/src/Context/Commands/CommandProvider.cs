/*
 * Manages one batch file kept in a Cmd folder under the settings path: it writes the file,
 * creating the folder first if needed, starts it if it exists, and deletes it if it exists. All
 * three operations find the file through GetExternalCommandPath, so they always act on the same
 * file.
 */
using System.Diagnostics;
using System.IO;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
namespace Net.Tortevik.DorneDex.Context.Context.Commands
{
	public static class CommandProvider
	{
		private const string CommandPath = "Cmd";

		private const string ExternalCommandFile = "ext-start.bat";

		public static void SaveExternalCommand(string text)
		{
			string externalCommandPath = GetExternalCommandPath();
			string directoryName = Path.GetDirectoryName(externalCommandPath);
			if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
			File.WriteAllText(externalCommandPath, text);
		}

		public static void RunExternalCommand()
		{
			string externalCommandPath = GetExternalCommandPath();
			if (File.Exists(externalCommandPath))
			{
				// The using disposes only the returned Process handle; the method does not wait
				// for the started command to finish.
				using (System.Diagnostics.Process.Start(externalCommandPath))
				{
				}
			}
		}

		public static string GetExternalCommandPath()
		{
			return Path.Combine(ProductProvider.EnvironmentInfo.GetSettingsPath(), CommandPath, ExternalCommandFile);
		}

		public static void DeleteExternalCommand()
		{
			string externalCommandPath = GetExternalCommandPath();
			if (File.Exists(externalCommandPath))
			{
				File.Delete(externalCommandPath);
			}
		}
	}
}
