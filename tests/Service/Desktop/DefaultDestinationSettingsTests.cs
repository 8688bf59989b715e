using System;
using Net.Tortevik.PRINORA.Defs.Destination.S3Compatible;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Destination.S3Compatible;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Xunit;

namespace Tests.Service.Desktop
{
	/// <summary>
	/// The defaults the service gives the desktop apps for a new destination of each kind, and the
	/// rules that tell whether a destination's settings are still the defaults (the apps then show
	/// it as not customized).
	/// </summary>
	public class DefaultDestinationSettingsTests
	{
		[Theory]
		[InlineData("Folder")]
		[InlineData("Ftp")]
		[InlineData("AmazonS3")]
		[InlineData("S3Compatible")]
		[InlineData("Azure")]
		[InlineData("BackBlaze")]
		public void NewDestinationOfEachKindIsDefault(string kind)
		{
			// Each kind has its own default check, so the creator and the check are picked
			// together per row.
			Func<BaseJobDestintionInfo> create;
			Func<BaseJobDestintionInfo, bool> isDefault;
			switch (kind)
			{
				case "Folder": create = DefaultFolderSetting.CreateDefaultSettings; isDefault = x => ((PRINORA.Channel.Contract.DataContract.Destination.Folder.JobDestinationFolderInfo)x).IsDefaultSettings(); break;
				case "Ftp": create = DefaultFtpSetting.CreateDefaultSettings; isDefault = x => ((JobDestinationFtpInfo)x).IsDefaultSettings(); break;
				case "AmazonS3": create = DefaultAmazonSetting.CreateDefaultSettings; isDefault = x => ((PRINORA.Channel.Contract.DataContract.Destination.AmazonS3.JobDestinationAmazonS3Info)x).IsDefaultSettings(); break;
				// S3-compatible is checked with IsDefaultAdvancedSettings; the other kinds use
				// IsDefaultSettings.
				case "S3Compatible": create = DefaultS3CompatibleSetting.CreateDefaultSettings; isDefault = x => ((JobDestinationS3CompatibleInfo)x).IsDefaultAdvancedSettings(); break;
				case "Azure": create = DefaultAzureSetting.CreateDefaultSettings; isDefault = x => ((PRINORA.Channel.Contract.DataContract.Destination.Azure.JobDestinationAzureInfo)x).IsDefaultSettings(); break;
				// The default branch serves "BackBlaze", the only row left.
				default: create = DefaultBackBlazeSetting.CreateDefaultSettings; isDefault = x => ((PRINORA.Channel.Contract.DataContract.Destination.BackBlaze.JobDestinationBackBlazeInfoDto)x).IsDefaultSettings(); break;
			}

			var info = create();

			Assert.True(isDefault(info));
			Assert.True(info.IsDefaultAdvancedSetting);
			Assert.Null(info.JobId);
			Assert.Null(info.DestinationId);
			Assert.True(info.JobDestinationSettings.IsDefault());
			// Each call gives settings of its own.
			Assert.NotSame(info.JobDestinationSettings, create().JobDestinationSettings);
		}

		/// <summary>
		/// The rows fix which settings IsDefault counts. Plain and GFS retention changes still
		/// count as default. Incremental retention, backup types, the emergency type and either
		/// upload-speed setting do not.
		/// </summary>
		[Theory]
		[InlineData("none", true)]
		[InlineData("keep", true)]
		[InlineData("gfs", true)]
		[InlineData("inc-keep", false)]
		[InlineData("backup-type", false)]
		[InlineData("emergency", false)]
		[InlineData("speed-limit", false)]
		[InlineData("speed-value", false)]
		public void JobDestinationSettingsStayDefaultUntilACountedSettingChanges(string change, bool expected)
		{
			var settings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
			switch (change)
			{
				case "keep": settings.KeepInfo.Months = 1; break;
				case "gfs": settings.GfsKeepInfo.WeeklyWeeks = 4; break;
				case "inc-keep": settings.IncKeepInfo.Days = 3; break;
				case "backup-type": settings.BackupTypes.Tran = false; break;
				case "emergency": settings.JobDestinationType = JobDestinationType.Emergency; break;
				case "speed-limit": settings.IsUploadSpeedLimitEnabled = true; break;
				case "speed-value": settings.MaxUploadSpeedKilobytesPerSecond = 2048; break;
			}

			Assert.Equal(expected, settings.IsDefault());
		}

		/// <summary>
		/// Plain FTP is default only in active mode, and SFTP in either mode. Turning on keep-alive
		/// or fingerprint verification makes the settings non-default.
		/// </summary>
		[Theory]
		[InlineData(FtpProtocol.Ftp, FtpConnectionType.Active, false, false, true)]
		[InlineData(FtpProtocol.Ftp, FtpConnectionType.Passive, false, false, false)]
		[InlineData(FtpProtocol.Sftp, FtpConnectionType.Passive, false, false, true)]
		[InlineData(FtpProtocol.Sftp, FtpConnectionType.Active, false, true, false)]
		[InlineData(FtpProtocol.FtpExplicit, FtpConnectionType.Active, true, false, false)]
		public void FtpSettingsAreDefaultForActiveOrSftpWithoutKeepAliveOrFingerprint(FtpProtocol protocol, FtpConnectionType connection, bool keepAlive, bool verifyFingerprint, bool expected)
		{
			var info = DefaultFtpSetting.CreateDefaultSettings();
			info.FtpDestinationSettingsInfo.FtpProtocol = protocol;
			info.FtpDestinationSettingsInfo.ConnectionType = connection;
			info.FtpDestinationSettingsInfo.KeepAlive = keepAlive;
			info.FtpDestinationSettingsInfo.VerifyServerFingerprint = verifyFingerprint;

			Assert.Equal(expected, info.IsDefaultSettings());
		}

		/// <summary>
		/// Defaults depend on the preset. AmazonS3 is default with 4 threads and multipart, Wasabi
		/// with 4 threads and no multipart, and DigitalOcean with 1 thread and no multipart. Any
		/// other pair is non-default.
		/// </summary>
		[Theory]
		[InlineData(S3PresetType.AmazonS3, 4, true, true)]
		[InlineData(S3PresetType.AmazonS3, 4, false, false)]
		[InlineData(S3PresetType.AmazonS3, 2, true, false)]
		[InlineData(S3PresetType.Wasabi, 4, false, true)]
		[InlineData(S3PresetType.Wasabi, 2, true, false)]
		[InlineData(S3PresetType.DigitalOcean, 1, false, true)]
		public void S3CompatibleSettingsAreDefaultByTheirPreset(S3PresetType preset, byte threads, bool multipart, bool expected)
		{
			var info = DefaultS3CompatibleSetting.CreateDefaultSettings();
			// PresetType is stored as a byte, so the enum is cast.
			info.S3SettingsInfo.PresetType = (byte)preset;
			info.S3SettingsInfo.MultipleParallelThread = threads;
			info.S3SettingsInfo.SupportMultipartUpload = multipart;

			Assert.Equal(expected, info.IsDefaultAdvancedSettings());
		}

		[Fact]
		public void CloudDestinationWithAFolderIsNotDefault()
		{
			var amazon = DefaultAmazonSetting.CreateDefaultSettings();
			var azure = DefaultAzureSetting.CreateDefaultSettings();
			var s3 = DefaultS3CompatibleSetting.CreateDefaultSettings();
			var backBlaze = DefaultBackBlazeSetting.CreateDefaultSettings();
			// Only the folder path changes; every other setting stays at its default.
			foreach (var info in new BaseJobDestintionInfo[] { amazon, azure, s3, backBlaze })
			{
				info.JobDestinationSettings.Path = "backups";
			}

			// A folder inside the bucket or container is enough to mark a cloud destination as
			// customized.
			Assert.False(amazon.IsDefaultSettings());
			Assert.False(azure.IsDefaultSettings());
			Assert.False(s3.IsDefaultAdvancedSettings());
			Assert.False(backBlaze.IsDefaultSettings());
		}
	}
}
