/*
 * Loads the guarded service's identity (names, description, company, update folder) once, in the
 * static constructor, from an XML file beside the executable, and falls back to built-in defaults.
 * Every property is set before the class is first used, and other code builds service names,
 * event-log sources and ProgramData paths from them.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace DorneDex.WatchDogService
{
	public static class TargetServiceProvider
	{
		private const string ProviderFileName = "DorneDex.Provider.xml";

		private const string DefaultAppName = "SQLBackupAndFTP";

		private const string DefaultCompanyName = "Tortevik.NET";

		private const string DefaultServiceName = "SQLBackupAndFTP Client Service";

		private const string DefaultDisplayName = "SQLBackupAndFTP (SQL Server backup)";

		private const string DefaultDescription = "Backups, monitors and restores SQL Server databases";

		static TargetServiceProvider()
		{
			var xmlDocument = new XmlDocument();
			string path = Path.Combine(Tools.AppFolderPath, ProviderFileName);
			try
			{
				// A missing file is not an error: all defaults apply, and AppName comes from the
				// folder name.
				if (!File.Exists(path))
				{
					SetDefault();
				}
				else
				{
					xmlDocument.Load(path);
					XElement labelXml = XElement.Load(new XmlNodeReader(xmlDocument)).XPathSelectElement("/label");
					// Each attribute is looked up on the label element; if the element or the
					// attribute is absent, only that property falls back, FolderUpdate to an empty
					// string.
					FolderUpdate = labelXml?.Attributes().FirstOrDefault(attribute => attribute.Name == "FolderUpdate")?.Value ?? string.Empty;
					CompanyName = labelXml?.Attributes().FirstOrDefault(attribute => attribute.Name == "CompanyName")?.Value ?? DefaultCompanyName;
					ServiceName = labelXml?.Attributes().FirstOrDefault(attribute => attribute.Name == "ServiceName")?.Value ?? DefaultServiceName;
					DisplayName = labelXml?.Attributes().FirstOrDefault(attribute => attribute.Name == "DisplayName")?.Value ?? DefaultDisplayName;
					Description = labelXml?.Attributes().FirstOrDefault(attribute => attribute.Name == "Description")?.Value ?? DefaultDescription;
					AppName = labelXml?.Attributes().FirstOrDefault(attribute => attribute.Name == "AppName")?.Value ?? GetAppName();
				}
			}
			catch (Exception)
			{
				// Any load or parse failure resets every property, discarding values already read
				// from the file.
				SetDefault();
			}
		}

		private static void SetDefault()
		{
			CompanyName = DefaultCompanyName;
			ServiceName = DefaultServiceName;
			DisplayName = DefaultDisplayName;
			Description = DefaultDescription;
			FolderUpdate = string.Empty;
			AppName = GetAppName();
		}

		private static string GetAppName()
		{
			try
			{
				// AppName defaults to the name of the folder holding the executable, so a folder
				// ending in \MyApp gives MyApp; the constant is used only if that fails.
				return new DirectoryInfo(Tools.AppFolderPath).Name;
			}
			catch (Exception)
			{
				return DefaultAppName;
			}
		}

		public static string FolderUpdate { get; private set; }

		public static string CompanyName { get; private set; }

		public static string AppName { get; private set; }

		public static string ServiceName { get; private set; }

		public static string DisplayName { get; private set; }

		public static string Description { get; private set; }
	}
}
