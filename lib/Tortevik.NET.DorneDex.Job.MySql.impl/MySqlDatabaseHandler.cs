using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.SqlServerMeta.ServerFeature;

namespace Tortevik.NET.DorneDex.Job.MySql.impl
{
	/// <summary>
	/// Backs up a MySQL job's databases (the base runs each through the connection's
	/// MySqlDatabaseOperations); the dumps are ".sql" files.
	/// </summary>
	public class MySqlDatabaseHandler : BaseDatabaseHandler
	{
		public MySqlDatabaseHandler(IJob job)
			: base(job)
		{
		}

		protected override string GetOutputFileExt()
		{
			return ".sql";
		}

		public override IEnumerable<string> GetBackupExtensions()
		{
			return new MySqlServerFeatures().GetBackupFileExtensions();
		}
	}
}
