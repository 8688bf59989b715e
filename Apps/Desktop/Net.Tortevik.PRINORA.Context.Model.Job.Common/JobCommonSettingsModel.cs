using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Common
{
	/// <summary>The settings all jobs share (the temporary folder), loaded from and saved to the service.</summary>
	public class JobCommonSettingsModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private string _tempFolder;
		private bool _isInstalled7Zip;

		public JobCommonSettingsModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			LoadJobCommonSettingsCommand = CommandFactory.Create(p => Load(Channel.RunF(s => s.GetJobCommonInfo()).GetValueOrThrow()));
			SaveJobCommonSettingsCommand = CommandFactory.Create(p => Save());
		}

		public string TempFolder
		{
			get { return _tempFolder; }
			set { SetField(ref _tempFolder, value); }
		}

		/// <summary>Whether 7-Zip is installed where the service runs (told by the service).</summary>
		public bool IsInstalled7Zip
		{
			get { return _isInstalled7Zip; }
			// Set only by Load, and Save never sends it back.
			private set { SetField(ref _isInstalled7Zip, value); }
		}

		public DelegateCommand LoadJobCommonSettingsCommand { get; }

		public DelegateCommand SaveJobCommonSettingsCommand { get; }

		public void Load(JobCommonSettingsInfo info)
		{
			// A null info clears the folder and reports 7-Zip as not installed.
			TempFolder = info?.TempFolder;
			IsInstalled7Zip = info?.IsInstalled7Zip ?? false;
		}

		private void Save()
		{
			// Only the temporary folder goes to the service.
			var info = new JobCommonSettingsInfo { TempFolder = TempFolder };
			Channel.RunF(s => s.SaveJobCommonInfo(info)).GetValueOrThrow();
		}

		/// <summary>
		/// When no channel was given, the app's channel is used, looked up at each call.
		/// </summary>
		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;
	}
}
