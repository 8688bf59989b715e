using System;
using System.IO;
using System.Runtime.Serialization;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption
{
	/// <summary>
	/// The backup options of a job's database server as the advanced options windows edit them
	/// (on a copy: <see cref="Clone"/>); each kind of server has its own.
	/// </summary>
	public abstract class BaseBackupOptionsModel : ModelBase, ICloneable
	{
		public abstract BaseBackupOptionsInfo ToContract();

		public object Clone()
		{
			return FromContract(ToContract());
		}

		/// <summary>A copy of the service's options (every data member), so that an edited copy leaves the first untouched.</summary>
		protected static T CopyInfo<T>(T info) where T : BaseBackupOptionsInfo
		{
			var serializer = new DataContractSerializer(typeof(BaseBackupOptionsInfo));
			using (var stream = new MemoryStream())
			{
				serializer.WriteObject(stream, info);
				stream.Position = 0;
				return (T)serializer.ReadObject(stream);
			}
		}

		/// <summary>The model of the service's options (null: none, or a kind the app does not edit).</summary>
		public static BaseBackupOptionsModel FromContract(BaseBackupOptionsInfo info)
		{
			switch (info)
			{
				case MySqlBackupOptionsInfo mySql:
					return new MySqlBackupOptionsModel(mySql);
				case PostgreSqlBackupOptionsInfo postgreSql:
					return new PostgreSqlBackupOptionsModel(postgreSql);
				case LocalPostgreSqlBackupOptionsInfo localPostgreSql:
					return new LocalPostgreSqlBackupOptionsModel(localPostgreSql);
				case PhpMyAdminBackupOptionsInfo phpMyAdmin:
					return new PhpMyAdminBackupOptionsModel(phpMyAdmin);
				case LocalSqlBackupOptionsInfo localSql:
					return new LocalSqlBackupOptionsModel(localSql);
				default:
					return null;
			}
		}
	}
}
