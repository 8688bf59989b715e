using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Connection.Ext
{
	/// <summary>
	/// The tools' folder of a database server installed on this machine, as App Config finds it (034
	/// ConnectionExt.GetDbmsBinPath): the "bin" folder of the newest installation the registry lists.
	/// </summary>
	public static class ConnectionExt
	{
		public const string BinFolderName = "bin";

		/// <summary>The bin folder of the newest installed version of the server type, or null when none is listed.</summary>
		public static string GetDbmsBinPath(this ServerType serverType)
		{
			string installationsPath, keyStart, versionValue, locationValue;
			switch (serverType)
			{
				case ServerType.MySqlServer:
					installationsPath = @"SOFTWARE\WOW6432Node\MySQL AB";
					keyStart = "MySQL Server";
					versionValue = "Version";
					locationValue = "Location";
					break;
				case ServerType.PostgreSql:
					installationsPath = @"SOFTWARE\PostgreSQL\Installations";
					keyStart = "postgresql-";
					versionValue = "CLT_Version";
					locationValue = "Base Directory";
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(serverType), serverType, "No tools' folder is looked up for the server type.");
			}
			using (var installations = Registry.LocalMachine.OpenSubKey(installationsPath))
			{
				if (installations == null)
				{
					return null;
				}
				return installations.GetSubKeyNames()
					.Where(x => x.StartsWith(keyStart, StringComparison.InvariantCultureIgnoreCase))
					.Select(x =>
					{
						using (var key = installations.OpenSubKey(x))
						{
							var location = key?.GetValue(locationValue) as string;
							return Version.TryParse(key?.GetValue(versionValue) as string, out var version) && !string.IsNullOrEmpty(location)
								? Tuple.Create(version, Path.Combine(location, BinFolderName))
								: null;
						}
					})
					.Where(x => x != null)
					.OrderByDescending(x => x.Item1)
					.Select(x => x.Item2)
					.FirstOrDefault();
			}
		}
	}
}
