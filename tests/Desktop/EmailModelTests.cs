using System;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using Xunit;
using ContractBackupType = PRINORA.Channel.Contract.DataContract.BackupType;

namespace Tests.Desktop
{
	public class EmailModelTests
	{
		/// <summary>
		/// Columns are mail kind, server, sender, port, authentication, user, and the text expected
		/// in Error. Null means the settings pass and only the missing recipient stops the test.
		/// </summary>
		[Theory]
		[InlineData(EmailType.Automatic, "", "", 0, false, "", null)]
		[InlineData(EmailType.Custom, "smtp.local", "me@example.org", 587, false, "", null)]
		[InlineData(EmailType.Custom, "", "me@example.org", 587, false, "", "SMTP server")]
		[InlineData(EmailType.Custom, "smtp.local", "me@example.org", 0, false, "", "port")]
		[InlineData(EmailType.Custom, "smtp.local", "not an address", 25, false, "", "sender")]
		[InlineData(EmailType.Custom, "smtp.local", "me@example.org", 25, true, "", "user name")]
		[InlineData(EmailType.Provider, "", "", 0, false, "", "Sign in")]
		public void MailSettingsAreCheckedBeforeATestMail(EmailType type, string server, string from, int port, bool auth, string user, string error)
		{
			var job = new BackupJobSettingsModel(5);
			// A clone, as the mail window edits one. Its EmailInfo still points at the job's, as
			// the two asserts below check.
			var settings = (EmailAdvancedSettingsModel)job.JobInfo.EmailInfo.EmailAdvancedSettings.Clone();
			settings.EmailType = type;
			settings.SmtpMailServer = server;
			settings.FromEmail = from;
			settings.PortMailServer = (ushort)port;
			settings.IsActiveAuth = auth;
			settings.UserName = user;
			Assert.Same(job.JobInfo.EmailInfo, settings.EmailInfo);
			Assert.Equal(5, settings.EmailInfo.JobId);

			// Without an address to send to, or with wrong settings, the test stops before the service.
			var args = new TestArgsModel();
			// No row gives a recipient, so the command throws in every row, whether or not the
			// settings pass.
			Assert.Throws<InvalidOperationException>(() => settings.TestEmailCommand.Execute(args));
			Assert.False(args.IsSucces);
			if (error == null)
			{
				Assert.Null(settings.Error);
				// With valid settings, the failure is reported on args instead of Error.
				Assert.Contains("address", args.ErrorMessage);
			}
			else
			{
				Assert.Contains(error, settings.Error, StringComparison.OrdinalIgnoreCase);
			}
		}

		[Fact]
		public void AJobsMailGoesOutWithItsAddressesAndBackupKinds()
		{
			var job = new BackupJobSettingsModel(5);
			job.JobInfo.Load(new BackupJobInfo { EmailInfo = new EmailInfo { Enabled = true, Success = "a@example.org; ,b@example.org", SuccessBackupTypes = new[] { ContractBackupType.Full, ContractBackupType.LogTran } } });
			var email = job.JobInfo.EmailInfo;
			Assert.Equal(5, email.JobId);
			// LogTran is listed under the name "TranLog".
			Assert.Equal(new[] { "Full", "TranLog" }, email.SuccessBackupTypes.Where(x => x.IsSelected).Select(x => x.Name));
			email.Failure = "ops";
			// "ops" is not a mail address, so it is the first wrong one found.
			Assert.Equal("ops", email.FirstWrongAddress());

			var info = job.JobInfo.ToContract().EmailInfo;
			Assert.Equal("a@example.org,b@example.org", info.Success);
			Assert.Equal(new[] { ContractBackupType.Full, ContractBackupType.LogTran }, info.SuccessBackupTypes);
			// No advanced settings were loaded, so the mail kind comes out Automatic.
			Assert.Equal(EmailType.Automatic, info.EmailAdvancedSettingsInfo.EmailType);
		}
	}
}
