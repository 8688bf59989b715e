/*
 * Describes backup support for an Azure-hosted SQL Server: only full backups, reported as "FULL",
 * no default user, and backup file extensions that end with the .bacpac extension.
 */
namespace Tortevik.SqlServerMeta.ServerFeature
{
	using System.Collections.Generic;

	public class AzureServerFeatures : CloudSqlServerFeatures, ISqlServerFeatures
	{
		public const string BackupAzureFileExtension = ".bacpac";

		/// <summary>
		/// Each access builds a new array, so callers may change it without affecting later reads.
		/// </summary>
		public BackupType[] AvailableBackupTypes { get { return new BackupType[] { BackupType.Full }; } }
		public string[] AvailableValueSuccessBackupTypeVar { get { return new string[] { "FULL" }; } }
		public IEnumerable<string> GetBackupFileExtensions()
		{
			yield return ".7z";
			yield return ".zip.\\d";
			yield return ".7z.\\d";
			yield return ".zip";
			yield return ".z\\d";
			yield return ".exe";
			yield return BackupAzureFileExtension;
		}

		public string DefaultUser { get { return null; } }
	}
}
