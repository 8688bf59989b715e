using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;
using PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
using PRINORA.Channel.Contract.DataContract.JobLog;
using PRINORA.Channel.Contract.DataContract.JobLog.JobLogDetail;
using PRINORA.Channel.Contract.DataContract.Maintenance;
using PRINORA.Channel.Contract.DataContract.Restore;
using PRINORA.Channel.Contract.OperationContract;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Xunit;

namespace Tests.Service.Desktop
{
	/// <summary>
	/// The desktop channel as WCF builds and uses it: the contract the service hosts, and the
	/// values it answers with, which travel by DataContractSerializer against the declared (base)
	/// type, so a kind arrives as itself only when the base lists it.
	/// </summary>
	public class DesktopChannelContractTests
	{
		/// <summary>
		/// The serializer is built for the declared type, as the channel's is. A subtype unknown to
		/// that type makes WriteObject throw instead of travelling.
		/// </summary>
		private static T RoundTrip<T>(T value)
		{
			var serializer = new DataContractSerializer(typeof(T));
			using (var stream = new MemoryStream())
			{
				serializer.WriteObject(stream, value);
				// Rewind so that ReadObject starts at the beginning of what was just written.
				stream.Position = 0;
				return (T)serializer.ReadObject(stream);
			}
		}

		/// <summary>
		/// These are all the destination kinds. Those without a default-settings class are sent
		/// freshly constructed.
		/// </summary>
		public static IEnumerable<object[]> Destinations()
		{
			// FTP gets a host and protocol so the check covers nested settings, not only
			// base-class members.
			var ftp = DefaultFtpSetting.CreateDefaultSettings();
			ftp.FtpDestinationSettingsInfo.HostName = "127.0.0.1";
			ftp.FtpDestinationSettingsInfo.FtpProtocol = FtpProtocol.Sftp;
			yield return new object[] { ftp };
			yield return new object[] { DefaultFolderSetting.CreateDefaultSettings() };
			yield return new object[] { DefaultAmazonSetting.CreateDefaultSettings() };
			yield return new object[] { DefaultS3CompatibleSetting.CreateDefaultSettings() };
			yield return new object[] { DefaultAzureSetting.CreateDefaultSettings() };
			yield return new object[] { DefaultBackBlazeSetting.CreateDefaultSettings() };
			yield return new object[] { new JobDestinationDropboxInfo() };
			yield return new object[] { new JobDestinationGoogleDriveInfo() };
			yield return new object[] { new JobDestinationBoxInfo() };
			yield return new object[] { new JobDestinationOneDriveInfo() };
			yield return new object[] { new JobDestinationOneDrive4BusinessInfo() };
			yield return new object[] { new JobDestinationYandexDiskInfoDto() };
		}

		[Theory]
		[MemberData(nameof(Destinations))]
		public void EveryDestinationKind_TravelsAsItself(BaseJobDestintionInfo sent)
		{
			// These members belong to the base class and are set after creation, so every kind
			// must also carry its inherited fields.
			sent.JobId = 7;
			sent.ConfigurationName = "nightly";

			var received = RoundTrip(sent);

			// IsType needs the exact type, so a kind that comes back as its base or as another
			// kind fails.
			Assert.IsType(sent.GetType(), received);
			Assert.Equal(7, received.JobId);
			Assert.Equal("nightly", received.ConfigurationName);
			if (received is JobDestinationFtpInfo ftp)
			{
				Assert.Equal("127.0.0.1", ftp.FtpDestinationSettingsInfo.HostName);
				Assert.Equal(FtpProtocol.FtpShh, ftp.FtpDestinationSettingsInfo.FtpProtocol);
				// The port is never set here, so the value from CreateDefaultSettings must survive
				// the trip.
				Assert.Equal(DefaultFtpSetting.DefaultFtpPort, ftp.FtpDestinationSettingsInfo.Port);
			}
		}

		/// <summary>
		/// Each row pairs the type the contract declares with one subtype carrying a non-default
		/// value, so a missing known type or a dropped member shows up.
		/// </summary>
		public static IEnumerable<object[]> Kinds()
		{
			yield return new object[] { typeof(BaseBackupOptionsInfo), new LocalSqlBackupOptionsInfo { CopyOnly = true } };
			yield return new object[] { typeof(BaseBackupOptionsInfo), new RemoteSqlBackupOptionsInfo { ScriptData = true } };
			yield return new object[] { typeof(BaseBackupOptionsInfo), new AzureSqlBackupOptionsInfo { MakeReadOnly = true } };
			yield return new object[] { typeof(BaseBackupOptionsInfo), new PostgreSqlBackupOptionsInfo { FileFormat = PostgreSqlFileFormat.Custom } };
			yield return new object[] { typeof(BaseBackupOptionsInfo), new LocalPostgreSqlBackupOptionsInfo { CustomArguments = "--no-comments" } };
			yield return new object[] { typeof(BaseJobInfo), new BackupJobInfo { CompressionInfo = new CompressionInfo { CompressionLevel = CompressionLevel.Maximum, IsEncryptionEnabled = true } } };
			yield return new object[] { typeof(BaseJobInfo), new RestoreJobInfo { RestoreItemInfos = new[] { new RestoreItemInfo { RestoreObjectName = "sales" } } } };
			yield return new object[] { typeof(BaseJobInfo), new MaintenanceJobInfo() };
			yield return new object[] { typeof(JobLogDetailBase), new BackupLogDetailsInfo { JobObjectInfos = new JobObjectBaseInfo[] { new BackupObjectInfo { ObjectName = "sales", Size = 10 } } } };
			yield return new object[] { typeof(JobLogDetailBase), new RestoreLogDetailsInfo { JobObjectInfos = new JobObjectBaseInfo[] { new RestoreObjectInfo { ObjectName = "sales" } } } };
			yield return new object[] { typeof(BaseJobSettingsInfo), new RestoreJobSettingsInfo { HasValue = true, RestoreJobInfo = new RestoreJobInfo() } };
		}

		[Theory]
		[MemberData(nameof(Kinds))]
		public void EveryKindOfOptionsJobLogAndSettings_TravelsAsItself(Type declared, object sent)
		{
			// Serializing against the declared type rather than sent.GetType() tests the
			// known-type lists of the base.
			var serializer = new DataContractSerializer(declared);
			object received;
			using (var stream = new MemoryStream())
			{
				serializer.WriteObject(stream, sent);
				stream.Position = 0;
				received = serializer.ReadObject(stream);
			}

			Assert.IsType(sent.GetType(), received);
			switch (received)
			{
				case BackupJobInfo job:
					Assert.Equal(CompressionLevel.NormalUltra, job.CompressionInfo.CompressionLevel);
					Assert.True(job.CompressionInfo.IsEncryptionEnabled);
					break;
				case JobLogDetailBase detail:
					Assert.Equal("sales", Assert.Single(detail.JobObjectInfos).ObjectName);
					// The items are declared as JobObjectBaseInfo, so each must also keep its own
					// type inside the list.
					Assert.IsType(((JobLogDetailBase)sent).JobObjectInfos[0].GetType(), detail.JobObjectInfos[0]);
					break;
			}
		}

		[Fact]
		public void DesktopContract_IsADuplexWcfContract_WhoseCallsAllAnswer()
		{
			// GetContract builds the description from the interface's WCF attributes, with no host
			// or binding.
			var contract = ContractDescription.GetContract(typeof(IDesktopAppService));

			// The description lists the callback's operations too: the service's are those it receives.
			var calls = contract.Operations.Where(o => o.Messages[0].Direction == MessageDirection.Input).ToList();

			Assert.Equal(typeof(ICallbackDesktopAppService), contract.CallbackContractType);
			// This is the number of service operations, so adding or removing a call changes it.
			Assert.Equal(105, calls.Count);
			// No call is one-way, so every call gets a reply or a fault the app can wait on.
			Assert.DoesNotContain(calls, o => o.IsOneWay);
			// WCF needs operation names within a contract to be unique.
			Assert.Equal(calls.Count, calls.Select(o => o.Name).Distinct().Count());
		}
	}
}
