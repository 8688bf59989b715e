using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption
{
	/// <summary>The options of a local PostgreSQL job (its tools' custom arguments), sent back as loaded.</summary>
	public class LocalPostgreSqlBackupOptionsModel : BaseBackupOptionsModel
	{
		private readonly LocalPostgreSqlBackupOptionsInfo _info;

		public LocalPostgreSqlBackupOptionsModel(LocalPostgreSqlBackupOptionsInfo info = null)
		{
			_info = info == null ? new LocalPostgreSqlBackupOptionsInfo() : CopyInfo(info);
		}

		public override BaseBackupOptionsInfo ToContract()
		{
			return CopyInfo(_info);
		}
	}
}
