using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;
using Tortevik.SqlServerMeta.ServerFeature;

namespace Tortevik.NET.DorneDex.Job.MySql.impl
{
	/// <summary>
	/// Cleans a MySQL job's old backups: its files are told by the MySQL server features'
	/// backup file patterns.
	/// </summary>
	public class MySqlCleanupHandler : CleanupHandler3
	{
		public override IEnumerable<string> BackupExtensionPatterns => new MySqlServerFeatures().GetBackupFileExtensionPatterns();
	}
}
