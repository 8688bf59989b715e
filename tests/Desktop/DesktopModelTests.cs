using System.Collections.ObjectModel;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using Net.Tortevik.PRINORA.Context.Model.Security;
using Net.Tortevik.PRINORA.Context.Watcher;
using PRINORA.Channel.Contract.DataContract;
using Xunit;

namespace Tests.Desktop
{
	public class DesktopModelTests
	{
		[Theory]
		[InlineData("secret", "secret", true, null)]
		[InlineData("secret", "other", false, "ConfirmPassword")]
		[InlineData("", "", false, "Password")]
		public void APasswordIsSetTwiceTheSame(string password, string confirm, bool matching, string wrong)
		{
			var model = new PasswordSetupModel { Password = password, ConfirmPassword = confirm };
			Assert.Equal(matching, model.IsConfirmPasswordMatching);
			Assert.Equal(wrong == null, model.Error == null);
			if (wrong != null)
			{
				Assert.NotNull(model[wrong]);
			}
		}

		[Fact]
		public void TheWatcherTellsOfChangesDeepInTheModel()
		{
			var schedule = ScheduleInfoModel.FromContract(1, null);
			// The deep watcher sees nested changes; the named one only the properties listed.
			var deep = new ModelWatcher(true) { Model = schedule };
			var named = new ModelWatcher(false, "IsEnabled") { Model = schedule };

			schedule.BackupInfos[BackupType.Full].Hours = 12;
			Assert.True(deep.IsModelStatusChanged);
			Assert.False(named.IsModelStatusChanged);

			schedule.IsEnabled = true;
			Assert.True(named.IsModelStatusChanged);

			deep.Model = schedule;
			// Replacing the whole collection counts as a change too.
			schedule.BackupInfos.BackupInfos = new ObservableCollection<ScheduleBackupInfoModel>();
			Assert.True(deep.IsModelStatusChanged);
		}
	}
}
