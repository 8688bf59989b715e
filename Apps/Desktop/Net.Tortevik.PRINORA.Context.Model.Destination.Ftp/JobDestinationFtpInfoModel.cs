using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;

namespace Net.Tortevik.PRINORA.Context.Model.Destination.Ftp
{
	/// <summary>
	/// An FTP destination of a job as the user edits it: the server (<see cref="Settings"/>),
	/// the login (<see cref="AccessInfo"/>) and the job's own settings of it (folder, what to
	/// keep). <see cref="TestCommand"/> has the service connect with it, <see cref="SaveCommand"/>
	/// gives it to the service; both refuse settings that are not valid, before asking.
	/// </summary>
	public class JobDestinationFtpInfoModel : BaseJobDestinationSettingsModel, IWithAdvancedSettings
	{
		private FtpSettingsModel _settings = new FtpSettingsModel();
		private FtpAccessInfoModel _accessInfo = new FtpAccessInfoModel();
		private TestResultInfo _testResult;

		public JobDestinationFtpInfoModel(int? jobId, DesktopChannelHandler channel = null)
			: base(jobId, channel)
		{
			TestCommand = CommandFactory.Create(p => TestResult = Test());
			SaveCommand = CommandFactory.Create(p => Save());
		}

		public FtpSettingsModel Settings
		{
			get { return _settings; }
			set { SetField(ref _settings, value ?? new FtpSettingsModel()); }
		}

		public FtpAccessInfoModel AccessInfo
		{
			get { return _accessInfo; }
			set { SetField(ref _accessInfo, value ?? new FtpAccessInfoModel()); }
		}

		public TestResultInfo TestResult
		{
			get { return _testResult; }
			private set { SetField(ref _testResult, value); }
		}

		/// <summary>The advanced settings are filled in (shown) rather than left at the defaults.</summary>
		public bool IsFilledAdvancedSettings
		{
			get { return !IsDefaultAdvancedSetting; }
			set
			{
				IsDefaultAdvancedSetting = !value;
				OnPropertyChanged();
			}
		}

		/// <summary>The destination as the service saved it (after <see cref="SaveCommand"/>).</summary>
		public JobLinkDestinationShortInfo Saved { get; private set; }

		public DelegateCommand TestCommand { get; }

		public DelegateCommand SaveCommand { get; }

		/// <summary>What keeps the destination from being used, or null.</summary>
		public override string Validate()
		{
			return Settings.Error ?? AccessInfo.ValidateFor(Settings.Protocol);
		}

		public JobDestinationFtpInfo ToContract()
		{
			var settings = Settings.ToContract();
			if (IsDefaultAdvancedSetting)
			{
				settings.FtpAdvancedSettings = new FtpAdvancedSettingsInfo();
			}
			return new JobDestinationFtpInfo
			{
				JobId = JobId,
				DestinationId = DestinationId,
				Ord = Ord,
				ConfigurationName = ConfigurationName,
				IsDefaultAdvancedSetting = IsDefaultAdvancedSetting,
				JobDestinationSettings = JobDestinationSettings,
				FtpDestinationSettingsInfo = settings,
				FtpAccessInfo = AccessInfo.ToContract()
			};
		}

		public static JobDestinationFtpInfoModel FromContract(JobDestinationFtpInfo info, DesktopChannelHandler channel = null)
		{
			var model = new JobDestinationFtpInfoModel(info?.JobId, channel);
			if (info != null)
			{
				model.DestinationId = info.DestinationId;
				model.Ord = info.Ord;
				model.ConfigurationName = info.ConfigurationName;
				model.IsDefaultAdvancedSetting = info.IsDefaultAdvancedSetting;
				model.JobDestinationSettings = info.JobDestinationSettings ?? new JobDestinationSettings();
				model.Settings = FtpSettingsModel.FromContract(info.FtpDestinationSettingsInfo);
				model.AccessInfo = FtpAccessInfoModel.FromContract(info.FtpAccessInfo);
			}
			return model;
		}

		private JobDestinationFtpInfo CheckedContract()
		{
			var error = Validate();
			if (error != null)
			{
				throw new InvalidOperationException(error);
			}
			return ToContract();
		}

		private TestResultInfo Test()
		{
			var info = CheckedContract();
			return Channel.RunF(s => s.TestDestination(DestinationType.Ftp, info, null)).GetValueOrThrow();
		}

		private void Save()
		{
			var info = CheckedContract();
			var saved = Saved = Channel.RunF(s => s.SaveDestinationSettings(DestinationType.Ftp, info)).GetValueOrThrow();
			DestinationId = saved?.Destination?.Id ?? DestinationId;
		}
	}
}
