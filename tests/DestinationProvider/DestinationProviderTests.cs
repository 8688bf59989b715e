using System;
using DorneDex.Destination.Provider.Data;
using DorneDex.Destination.Provider.Meta;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Folder;
using JobDestinationType = PRINORA.Channel.Contract.DataContract.Destination.JobDestinationType;
using Xunit;

namespace Tests.DestinationProvider
{
	public class DestinationProviderTests
	{
		[Fact]
		public void StoredCredentials_RoundTrip_WithThePasswordProtected()
		{
			var xml = XDataSerializer.SerializeInstance(new UserCredentials("corp", "backup", "s3cret"));

			Assert.DoesNotContain("s3cret", xml);
			var read = XDataSerializer.LoadInstance<UserCredentials>(xml);
			Assert.Equal("corp", read.Domain);
			Assert.Equal("backup", read.UserName);
			Assert.Equal("s3cret", read.Password);
			Assert.Null(XDataSerializer.LoadInstance<UserCredentials>(string.Empty));
		}

		[Fact]
		public void UnprotectedSerializer_KeepsThePasswordPlain()
		{
			var xml = XDataSerializer.SerializeInstance(new UserCredentials("corp", "backup", "s3cret"), null, false);

			Assert.Contains("Password=\"s3cret\"", xml);
		}

		[Fact]
		public void JobDestinationSettings_AreReadIntoTheClassOfTheirDestinationType()
		{
			var stored = new FolderJobDestinationInfo
			{
				JobDestinationType = JobDestinationType.Emergency,
				Ord = 2,
				KeepInfo = new KeepInfo(3, 10),
				IsUploadSpeedLimitEnabled = true,
				MaxUploadSpeedKilobytesPerSecond = 512
			};
			var xml = XDataSerializer.SerializeInstance(stored);

			using (var serializer = new XDataSerializer(true))
			{
				var read = Assert.IsType<FolderJobDestinationInfo>(serializer.LoadDestinationDataInfo(1, xml));

				Assert.Equal(JobDestinationType.Emergency, read.JobDestinationType);
				Assert.Equal(2, read.Ord);
				Assert.Equal(3, read.KeepInfo.KeepMonths);
				Assert.Equal(10, read.KeepInfo.KeepDays);
				Assert.Equal(512, read.MaxUploadSpeedKilobytesPerSecond);
			}
		}

		[Theory]
		[InlineData("dst:Folder", 1)]
		[InlineData("dst:FTP", 2)]
		[InlineData("dst:AmazonS3", 3)]
		[InlineData("dst:AzureStorage", 8)]
		[InlineData("dst:OneDrive4Business", 9)]
		[InlineData("dst:S3Compatible", 12)]
		public void DestinationKeys_AndIds_NameTheSameMetaData(string key, short id)
		{
			var factory = new DestinationFactory();

			var byKey = factory.GetMetaData(key);
			var byId = factory.GetMetaData(id);

			Assert.Equal(id, byKey.MetaDataId);
			Assert.Equal(key, byId.ConfigurationKey);
			Assert.True(byKey.IsInstalled);
		}

		[Fact]
		public void UnknownDestinationKey_Throws()
		{
			Assert.Throws<InvalidOperationException>(() => new DestinationFactory().GetMetaData("dst:Tape"));
		}
	}
}
