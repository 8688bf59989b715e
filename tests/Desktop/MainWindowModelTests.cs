using System.Linq;
using System.ServiceProcess;
using Net.Tortevik.PRINORA.Context.Model.CommonSettings;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Compression;
using Net.Tortevik.PRINORA.Context.Model.Tools.Service;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.License;
using PRINORA.Channel.Contract.DataContract.Restore;
using Xunit;
using AppJobType = Net.Tortevik.PRINORA.Context.Model.Job.JobType;
using ContractCompressionInfo = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionInfo;
using ContractCompressionMethod = PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionMethod;
using ContractJobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;

namespace Tests.Desktop
{
	/// <summary>
	/// Conversions between contract and page models, with no service involved.
	/// </summary>
	public class MainWindowModelTests
	{
		[Fact]
		public void OpenedBackupJobTakesItsSettingsAndDestinationsInOrder()
		{
			// The list item gives the id and the settings give the name: the job takes "nightly",
			// not "listed".
			var item = new JobItemModel(new JobShortInfo { JobId = 7, JobName = "listed", JobType = ContractJobType.Backup }, () => null);
			var settings = new JobSettingInfo
			{
				HasValue = true,
				JobMetaInfo = new JobMetaInfo { Name = "nightly" },
				Destinations = new[]
				{
					new JobLinkDestinationShortInfo { Ord = 2, Destination = new DestinationShortInfo { Id = 20, Name = "ftp" } },
					new JobLinkDestinationShortInfo { Ord = 1, Destination = new DestinationShortInfo { Id = 10, Name = "folder" } },
					new JobLinkDestinationShortInfo { Ord = 0 }
				}
			};

			var job = Assert.IsType<BackupJobSettingsModel>(JobItemsModel.ToModel(item, settings, null));

			Assert.Equal(7, job.JobId);
			Assert.Equal("nightly", job.JobName);
			// The link with no destination (Ord 0) is dropped, and the rest are ordered by Ord: 10
			// (Ord 1), then 20 (Ord 2).
			Assert.Equal(new[] { 10, 20 }, job.DestinationItems.JobDestinationItems.Select(x => x.DestinationId));
		}

		[Fact]
		public void OpenedRestoreAndMaintenanceJobsGetTheirPages()
		{
			var restore = new JobItemModel(new JobShortInfo { JobId = 1, JobName = "r", JobType = ContractJobType.Restore }, () => null);
			var info = new RestoreJobInfo();
			var restoreJob = Assert.IsType<RestoreJobSettingsModel>(JobItemsModel.ToModel(restore, new RestoreJobSettingsInfo { HasValue = true, RestoreJobInfo = info }, null));
			// The restore info is kept by reference, not copied.
			Assert.Same(info, restoreJob.RestoreJobInfo);
			Assert.Equal(AppJobType.SqlRestore, restoreJob.JobType.Value);

			var maintenance = new JobItemModel(new JobShortInfo { JobId = 2, JobName = "m", JobType = ContractJobType.Maintenance }, () => null);
			var job = Assert.IsType<MaintenanceJobSettingsModel>(JobItemsModel.ToModel(maintenance, new JobSettingInfo { HasValue = true }, null));
			// With no meta info in the settings, the name comes from the list item.
			Assert.Equal("m", job.JobName);
		}

		[Theory]
		[InlineData(null, true)]
		[InlineData(LicenseType.Free, true)]
		[InlineData(LicenseType.Standard, false)]
		public void LicenceNoticeShowsForFreeOrUnknownLicence(LicenseType? type, bool alert)
		{
			var model = new LicenseStateModel();
			// A null here means no licence info, which shows the notice just as Free does.
			model.Take(type == null ? null : new LicenseInfo { LicenseType = type.Value });
			Assert.Equal(alert, model.Alert);
			Assert.Equal(type, model.About.LicenseType);
		}

		[Theory]
		[InlineData(true, ContractCompressionMethod.SevenZip, CompressionMethod.Max)]
		[InlineData(true, ContractCompressionMethod.Zip, CompressionMethod.Normal)]
		[InlineData(false, ContractCompressionMethod.SevenZip, CompressionMethod.None)]
		public void CompressionIsMaxOnlyWith7Zip(bool enabled, ContractCompressionMethod method, CompressionMethod expected)
		{
			// Max only with 7-Zip enabled. Zip gives Normal, and disabled gives None whatever the
			// method.
			Assert.Equal(expected, CompressionInfoModel.ToMethod(new ContractCompressionInfo { Enabled = enabled, CompressionMethod = method }));
		}

		[Theory]
		[InlineData(ServiceControllerStatus.Running, ServiceStatus.Started)]
		[InlineData(ServiceControllerStatus.StartPending, ServiceStatus.Starting)]
		[InlineData(ServiceControllerStatus.PausePending, ServiceStatus.Stopping)]
		[InlineData(ServiceControllerStatus.Paused, ServiceStatus.Stopped)]
		public void ServiceStateFromTheServiceManager(ServiceControllerStatus status, ServiceStatus expected)
		{
			// The pause states map to Stopping and Stopped, since the page has no paused state.
			Assert.Equal(expected, ServiceMonitorModel.ToStatus(status));
		}
	}
}
