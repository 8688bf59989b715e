using System;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.Destination.Ftp;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Enum;
using Net.Tortevik.PRINORA.Context.Model.Security;
using Xunit;

namespace Tests.Desktop
{
	public class JobAndDestinationModelTests
	{
		/// <summary>
		/// Results are flags: a job with neither databases nor destinations gets both bits.
		/// </summary>
		[Theory]
		[InlineData(false, false, JobStartManuallyResultState.DbListEmpty | JobStartManuallyResultState.DestinationListEmpty)]
		[InlineData(true, false, JobStartManuallyResultState.DestinationListEmpty)]
		[InlineData(false, true, JobStartManuallyResultState.DbListEmpty)]
		[InlineData(true, true, JobStartManuallyResultState.OK)]
		public void ABackupJobRunsWithDatabasesAndDestinations(bool database, bool destination, JobStartManuallyResultState expected)
		{
			var job = new BackupJobSettingsModel(7) { JobName = "Nightly" };
			// The database is always added and only IsSelected decides, so an unselected one still
			// counts as an empty list.
			job.JobInfo.DatabaseItems.Databases.Add(new DatabaseModel("shop") { IsSelected = database });
			if (destination)
			{
				job.DestinationItems.JobDestinationItems.Add(new JobDestinationItemModel(1, "Backups", DestinationType.Ftp));
			}
			Assert.Equal(expected, job.CheckBeforeRun());
			// Only refused states are run. An OK job would go on to call the service.
			if (expected != JobStartManuallyResultState.OK)
			{
				// Refused before the service is asked.
				var ex = Assert.Throws<JobCannotStartException>(() => job.RunJobCommand.Execute(null));
				Assert.Equal(expected, ex.State);
			}
		}

		[Theory]
		[InlineData("Nightly", true)]
		[InlineData("  ", false)]
		[InlineData("a/b", false)]
		public void AJobNeedsAName(string name, bool valid)
		{
			var job = new BackupJobSettingsModel { JobName = name };
			Assert.Equal(valid, job.Error == null);
			if (!valid)
			{
				Assert.Throws<InvalidOperationException>(() => job.SaveJobMetaInfoCommand.Execute());
			}
			// The job kind is Backup whatever the name.
			Assert.Equal(PRINORA.Channel.Contract.DataContract.Enum.JobType.Backup, job.ContractJobType);
		}

		[Theory]
		[InlineData("ftp.example.org", 21, FtpProtocol.Ftp, AuthenticationMethod.Password, null)]
		[InlineData("", 21, FtpProtocol.Ftp, AuthenticationMethod.Password, "host")]
		[InlineData("ftp://host/dir", 21, FtpProtocol.Ftp, AuthenticationMethod.Password, "host")]
		[InlineData("host", 70000, FtpProtocol.Ftp, AuthenticationMethod.Password, "port")]
		[InlineData("host", 21, FtpProtocol.Ftp, AuthenticationMethod.Key, "SFTP")]
		[InlineData("host", 22, FtpProtocol.FtpShh, AuthenticationMethod.Key, null)]
		public void FtpDestinationSettingsAreChecked(string host, int port, FtpProtocol protocol, AuthenticationMethod method, string error)
		{
			var model = new JobDestinationFtpInfoModel(3);
			model.Settings.HostName = host;
			model.Settings.Port = port;
			model.Settings.Protocol = protocol;
			model.AccessInfo.UserName = "backup";
			model.AccessInfo.AuthenticationMethod = EnumModel<AuthenticationMethod>.GetInstanse(method);
			// A key is set in every row, so only the method and protocol decide the key rows.
			model.AccessInfo.SshPrivateKey = "KEY";
			var message = model.Validate();
			if (error == null)
			{
				Assert.Null(message);
			}
			else
			{
				Assert.Contains(error, message, StringComparison.OrdinalIgnoreCase);
				// SaveCommand refuses whenever Validate returns a message.
				Assert.Throws<InvalidOperationException>(() => model.SaveCommand.Execute(null));
			}
		}

		[Fact]
		public void FtpDestinationGoesToTheServiceWithItsJob()
		{
			var model = new JobDestinationFtpInfoModel(3) { DestinationId = 5, IsDefaultAdvancedSetting = true };
			model.Settings.HostName = "127.0.0.1";
			model.Settings.Protocol = FtpProtocol.FtpImplicit;
			// The port comes from the default table for implicit FTPS, which is 990 as asserted
			// below.
			model.Settings.Port = FtpSettingsModel.EnumerateDefaultProtocolValues().Single(x => x.Protocol == FtpProtocol.FtpImplicit).Port;
			// Set to true, yet with IsDefaultAdvancedSetting true the contract carries false, as
			// asserted below.
			model.Settings.FtpAdvancedSettings.UseLargeBuffers = true;
			model.AccessInfo.UserName = "backup";
			model.AccessInfo.Password = "pw";

			var info = model.ToContract();
			Assert.Equal(3, info.JobId);
			Assert.Equal(990, info.FtpDestinationSettingsInfo.Port);
			Assert.False(info.FtpDestinationSettingsInfo.FtpAdvancedSettings.UseLargeBuffers);
			// The round trip keeps host, password and destination id.
			var back = JobDestinationFtpInfoModel.FromContract(info);
			Assert.Equal("127.0.0.1", back.Settings.HostName);
			Assert.Equal("pw", back.AccessInfo.Password);
			Assert.Equal(5, back.DestinationId);
		}
	}
}
