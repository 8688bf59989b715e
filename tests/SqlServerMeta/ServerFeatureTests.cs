using System;
using System.Linq;
using Tortevik.SqlServerMeta;
using Tortevik.SqlServerMeta.ServerFeature;
using Tortevik.SqlServerMeta.ServerFeature.Ext;
using Tortevik.SqlServerMeta.ServerFeature.Postgresql;
using Xunit;

namespace Tests.SqlServerMeta
{
	public class ServerFeatureTests
	{
		[Theory]
		[InlineData("9.6.3", "--strict-names", true)]     // no entry of its own: nearest older, 9.6
		[InlineData("9.6.3", "--no-sync", false)]
		[InlineData("13.0", "--rows-per-insert", true)]   // newer than any entry: 12
		[InlineData("13.0", "--oids", false)]
		[InlineData("9.2", "--section", true)]
		[InlineData("9.2", "--jobs", false)]
		[InlineData("8.3", "-D", true)]
		[InlineData("8.4", "-D", false)]
		[InlineData("7.0", "--no-comments", true)]        // older than any entry: the newest list
		[InlineData(null, "--no-comments", true)]
		public void PgDump_TakesTheOptionsOfItsVersion(string version, string option, bool supported)
		{
			// A null version is passed on as null rather than parsed, and gets the same options as
			// the newest list, like 7.0 does.
			var parameters = PgDumpParameterFactory.EnumerateSupportedParameters(version == null ? null : new Version(version));

			Assert.Equal(supported, parameters.Contains(option));
		}

		[Fact]
		public void PgDump_UnsupportedOptionsAreThoseOfOtherVersionsOnly()
		{
			// 9.3 is a version with an entry of its own, so its own options must stay off this
			// list.
			var unsupported = PgDumpParameterFactory.GetUnsupportedParameters(new Version(9, 3));

			Assert.Contains("--if-exists", unsupported);
			// Options 9.3 takes itself, such as --oids and --jobs, must not show as unsupported
			// even though other versions lack them.
			Assert.DoesNotContain("--oids", unsupported);
			Assert.DoesNotContain("--jobs", unsupported);
			// Each option appears once, even when several other versions share it.
			Assert.Equal(unsupported.Length, unsupported.Distinct().Count());
		}

		[Theory]
		[InlineData(ServerType.Undefined, typeof(EmptyServerFeatures))]
		[InlineData(ServerType.AzureSqlServer, typeof(AzureSqlServerFeatures))]
		[InlineData(ServerType.LocalPostgreSql, typeof(LocalPostgreSqlServerFeatures))]
		public void Features_FollowTheServerType(ServerType serverType, Type expected)
		{
			Assert.IsType(expected, serverType.GetFeatures());
		}

		[Fact]
		public void Features_OfAnUnknownServerType_Throw()
		{
			// 8 is not a named value here, and GetFeatures throws rather than falling back. The
			// factory also throws for Undefined, where the extension gives EmptyServerFeatures.
			Assert.Throws<InvalidOperationException>(() => ((ServerType)8).GetFeatures());
			Assert.Throws<InvalidOperationException>(() => ServerFeaturesFactory.GetServerFeatures(ServerType.Undefined));
		}

		[Fact]
		public void AllFeatures_OnePerServer()
		{
			// Types are counted, not instances, so two objects of one class would count once.
			Assert.Equal(8, ServerFeaturesFactory.GetAllServerFeatureses().Select(f => f.GetType()).Distinct().Count());
		}

		[Fact]
		public void CloudBackups_AreOneFileWithoutManifest()
		{
			var features = new AzureServerFeatures();

			Assert.False(features.IsMultiFileBackup(BackupType.Full));
			Assert.Contains(".bacpac", ((ISqlServerFeatures)features).GetDatabaseBackupFileExtensions());
			// A single-file cloud backup has no manifest, so asking for its name throws.
			Assert.Throws<InvalidOperationException>(() => features.GetBackupManifestFileName());
		}
	}
}
