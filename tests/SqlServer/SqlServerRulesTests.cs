using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Selectors.Ext;
using ScriptingBackupOption = Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting.ScriptingBackupOption;
using Xunit;

namespace Tests.SqlServer
{
	public class SqlServerRulesTests
	{
		// The backup types a database's recovery model allows: no log backups under the simple model.
		[Theory]
		[InlineData(DbRecoveryModel.Full, SqlBackupType.Full, true)]
		[InlineData(DbRecoveryModel.Full, SqlBackupType.Diff, true)]
		[InlineData(DbRecoveryModel.Full, SqlBackupType.LogTran, true)]
		[InlineData(DbRecoveryModel.BulkLogged, SqlBackupType.LogTranCopy, true)]
		[InlineData(DbRecoveryModel.Simple, SqlBackupType.Full, true)]
		[InlineData(DbRecoveryModel.Simple, SqlBackupType.Diff, true)]
		[InlineData(DbRecoveryModel.Simple, SqlBackupType.LogTran, false)]
		[InlineData(DbRecoveryModel.Simple, SqlBackupType.LogTranCopy, false)]
		[InlineData(DbRecoveryModel.Full, SqlBackupType.Folder, false)]
		public void RecoveryModelDecidesWhichBackupTypesRun(DbRecoveryModel model, SqlBackupType type, bool expected)
		{
			Assert.Equal(expected, BackupTypeAttribute.CanBackup(model, new DbSqlBackupType(type)));
		}

		// Cleanup counts copy-only log backups as members of the log chain.
		[Theory]
		[InlineData(SqlBackupType.LogTran, SqlBackupType.LogTranCopy)]
		public void CleanupCountsCopiesAsChainMembers(SqlBackupType type, SqlBackupType copy)
		{
			Assert.Equal(type.ToByte(), copy.ToByte());
			Assert.NotEqual(SqlBackupType.Diff.ToByte(), type.ToByte());
		}

		// A copy-only full is no base of a later diff: cleanup does not take it for the chain's full.
		[Fact]
		public void CleanupDoesNotTakeACopyOnlyFullForTheChainsFull()
		{
			Assert.NotEqual(SqlBackupType.Full.ToByte(), SqlBackupType.FullCopy.ToByte());
			Assert.NotEqual(SqlBackupType.Diff.ToByte(), SqlBackupType.FullCopy.ToByte());
		}

		[Theory]
		[InlineData(SqlBackupType.Folder)]
		[InlineData(SqlBackupType.Incremental)]
		public void CleanupRejectsTypesOutsideTheChain(SqlBackupType type)
		{
			Assert.Throws<InvalidEnumArgumentException>(() => type.ToByte());
		}

		// Script generation options saved as XML: a section missing from the saved text stays on.
		[Fact]
		public void SavedScriptOptionsKeepMissingSectionsOn()
		{
			var serializer = new XmlSerializer(typeof(ScriptingBackupOption));
			var options = (ScriptingBackupOption)serializer.Deserialize(new StringReader("<ScriptingBackupOption ScriptData=\"false\" />"));

			Assert.False(options.ScriptData);
			Assert.True(options.ScriptViews);
			Assert.True(options.ScriptTabes);
		}
	}
}
