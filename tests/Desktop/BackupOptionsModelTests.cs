using System;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using Xunit;
using ContractSqlType = Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions.SqlType;
using SqlType = Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption.Enum.SqlType;

namespace Tests.Desktop
{
	public class BackupOptionsModelTests
	{
		/// <summary>
		/// No rows (SqlData false) reads as Without, whatever type the contract carries.
		/// </summary>
		[Theory]
		[InlineData(true, ContractSqlType.REPLACE, SqlType.Replace)]
		[InlineData(false, ContractSqlType.UPDATE, SqlType.Without)]
		public void MySqlExportTypeWithoutMeansNoRows(bool data, ContractSqlType type, SqlType expected)
		{
			var options = (MySqlBackupOptionsModel)BaseBackupOptionsModel.FromContract(new MySqlBackupOptionsInfo { SqlData = data, SqlType = type, ExtraCommandLineParameters = "--quick" });
			Assert.Equal(expected, options.SqlType.Value);

			// The window edits a copy: the job's options stay as they were until it is confirmed.
			var copy = (MySqlBackupOptionsModel)options.Clone();
			// Sets the opposite of what was loaded, so each row checks the other way back.
			copy.SqlType = EnumModel<SqlType>.GetInstanse(data ? SqlType.Without : SqlType.Update);
			Assert.Equal(expected, options.SqlType.Value);

			var info = (MySqlBackupOptionsInfo)copy.ToContract();
			Assert.Equal(!data, info.SqlData);
			// Without only clears SqlData. In the first row, the REPLACE loaded earlier still goes
			// out as the type; Update gives SqlData true with UPDATE.
			Assert.Equal(data ? type : ContractSqlType.UPDATE, info.SqlType);
			Assert.Equal("--quick", info.ExtraCommandLineParameters);
		}

		[Fact]
		public void BackupJobInfoSendsTheChosenDatabasesAndKeepsTheRest()
		{
			var job = new BackupJobSettingsModel();
			job.JobInfo.Load(new BackupJobInfo
			{
				DataBackupInfo = new DataBackupInfo { DataBases = new[] { new DbInfo { Name = "shop" } }, ExcludeDatabases = "tmp" },
				BackupOptionsInfo = new MySqlBackupOptionsInfo { SqlData = true }
			});
			// The unselected "crm" is not sent. The loaded "shop" stays ahead of the newly
			// selected "blog".
			job.JobInfo.DatabaseItems.Databases.Add(new DatabaseModel("crm") { IsSelected = false });
			job.JobInfo.DatabaseItems.Databases.Add(new DatabaseModel("blog") { IsSelected = true });

			var info = job.JobInfo.ToContract();
			Assert.Equal(new[] { "shop", "blog" }, info.DataBackupInfo.DataBases.Select(x => x.Name));
			Assert.Equal("tmp", info.DataBackupInfo.ExcludeDatabases);
			Assert.IsType<MySqlBackupOptionsInfo>(info.BackupOptionsInfo);
			// A job never saved has no id to save its info under.
			Assert.Throws<InvalidOperationException>(() => job.JobInfo.SaveJobInfoCommand.Execute());
			// The id set on the job reaches its JobInfo.
			job.JobId = 9;
			Assert.Equal(9, job.JobInfo.JobId);
		}

		/// <summary>
		/// No custom account means a service logon with no user. An explicit domain keeps the user
		/// text whole; without one, the domain is split off the user name.
		/// </summary>
		[Theory]
		[InlineData(false, "", null, null, null)]
		[InlineData(true, "", null, null, "user name")]
		[InlineData(true, @"CORP\backup", null, "CORP", "backup")]
		[InlineData(true, @"CORP\backup", "HQ", "HQ", @"CORP\backup")]
		public void SystemCredentialsOfAJob(bool custom, string user, string domain, string expectedDomain, string expected)
		{
			var model = new Net.Tortevik.PRINORA.Context.Model.JobCredentials.SystemCredentialsModel { IsCustom = custom, UserName = user, DomainName = domain, Password = "pw" };
			if (expected == "user name")
			{
				Assert.Contains(expected, model.Error);
				Assert.Throws<InvalidOperationException>(() => model.SaveJobSystemCredentialsCommand.Execute(new BackupJobSettingsModel(3)));
				return;
			}
			Assert.Null(model.Error);
			var info = model.ToContract();
			Assert.Equal(custom ? LogOnType.Custom : LogOnType.Service, info.LogOnType);
			Assert.Equal(expectedDomain, info.DomainName);
			Assert.Equal(expected, info.UserName);
			// A password goes out only with a custom account.
			Assert.Equal(custom ? "pw" : null, info.Password);
		}
	
		[Fact]
		public void AJobsScriptsGoOutInOrderWithoutEmptyOnes()
		{
			var job = new BackupJobSettingsModel();
			// Loaded out of order; the list is sorted by Order.
			job.JobInfo.Load(new BackupJobInfo { ScriptsInfo = new ScriptsInfo { IsEnabled = true, Before = new[] { new ScriptInfo { Script = "b", Order = 2 }, new ScriptInfo { Script = "a", Order = 1 } } } });
			var scripts = job.JobInfo.ScriptsInfo;
			Assert.Same(job, scripts.JobInfo.JobSettings);
			Assert.Equal("a", scripts.Before[0].Script);

			// The script window edits a copy, which then takes the first one's place.
			var copy = (ScriptInfoModel)scripts.Before[1].Clone();
			copy.Script = "  ";
			Assert.Equal("b", scripts.Before[1].Script);
			// Replace puts the copy where the item it was cloned from stood. A whitespace-only
			// script is then dropped on the way out.
			scripts.Replace(copy);
			scripts.Add(ScriptExecType.AfterExecution, "c");

			var info = job.JobInfo.ToContract().ScriptsInfo;
			Assert.True(info.IsEnabled);
			Assert.Equal(new[] { "a" }, info.Before.Select(x => x.Script));
			Assert.Equal(new[] { "c" }, info.After.Select(x => x.Script));
		}
	}
}
