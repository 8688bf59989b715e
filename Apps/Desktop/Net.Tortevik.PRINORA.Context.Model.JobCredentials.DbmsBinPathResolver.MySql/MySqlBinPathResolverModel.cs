/*
 * Tracks where a MySQL job finds its tools. Load asks the service for the detected folder and the
 * versions it offers. The start and cancel commands ask the service to begin or stop downloading
 * the chosen version by its URL. Stage, percent, error and result are settable properties the page
 * binds to.
 */
using System.Linq;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;

namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials.DbmsBinPathResolver.MySql
{
	/// <summary>
	/// Where a MySQL job finds the MySQL tools (mysqldump, mysql): the folder the service
	/// detected, or one the user gives, or one the service downloads (a version of the tools it
	/// offers; the download runs in the service, which tells its progress over the callback).
	/// </summary>
	public class MySqlBinPathResolverModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private MySqlBinPathInfo _info;
		private MySqlBinFilesDownloadVersionInfo _selectedVersion;
		private bool _isDownloading;
		private MySqlBinFilesDownloadStage _currentStage;
		private double _percent;
		private string _resultPath;
		private string _errorMessage;

		public MySqlBinPathResolverModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			LoadCommand = CommandFactory.Create(p => Load());
			// Start is enabled only with a version chosen and no download running; cancel is
			// enabled only while one runs.
			StartMySqlBinFilesDownloadCommand = CommandFactory.Create(p => StartDownload(), p => SelectedVersion != null && !IsDownloading);
			CancelMySqlBinFilesDownloadCommand = CommandFactory.Create(p => CancelDownload(), p => IsDownloading);
		}

		public MySqlBinPathInfo Info
		{
			get { return _info; }
			private set { SetField(ref _info, value); }
		}

		public string DetectedPath => Info?.DetectedPath;

		public MySqlBinFilesDownloadVersionInfo SelectedVersion
		{
			get { return _selectedVersion; }
			set { SetField(ref _selectedVersion, value); }
		}

		public bool IsDownloading
		{
			get { return _isDownloading; }
			set { SetField(ref _isDownloading, value); }
		}

		public MySqlBinFilesDownloadStage CurrentStage
		{
			get { return _currentStage; }
			set { SetField(ref _currentStage, value); }
		}

		public double Percent
		{
			get { return _percent; }
			set { SetField(ref _percent, value); }
		}

		/// <summary>The folder of the tools the user ends with (given or downloaded).</summary>
		public string ResultPath
		{
			get { return _resultPath; }
			set { SetField(ref _resultPath, value); }
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { SetField(ref _errorMessage, value); }
		}

		public DelegateCommand LoadCommand { get; }

		public DelegateCommand StartMySqlBinFilesDownloadCommand { get; }

		public DelegateCommand CancelMySqlBinFilesDownloadCommand { get; }

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		private void Load()
		{
			Info = Channel.RunF(s => s.GetMySqlBinPathInfo()).GetValueOrThrow();
			// DetectedPath is derived from Info, so its change is raised by hand.
			OnPropertyChanged(nameof(DetectedPath));
			// The first offered version is chosen; with no info or no versions it is null, which
			// keeps the start command disabled.
			SelectedVersion = Info?.AvailableVersions?.FirstOrDefault();
			// A path already set wins, so a second Load never replaces the user's folder; only a
			// null result takes the detected one.
			ResultPath = ResultPath ?? Info?.DetectedPath;
		}

		private void StartDownload()
		{
			var url = SelectedVersion.DownloadUrl;
			ErrorMessage = null;
			Percent = 0d;
			// The flag takes the service's answer, so a refused start leaves the start command
			// enabled.
			IsDownloading = Channel.RunF(s => s.StartMySqlBinFilesDownload(url)).GetValueOrThrow();
		}

		private void CancelDownload()
		{
			var url = SelectedVersion?.DownloadUrl;
			// With no version chosen nothing is sent, and IsDownloading is not changed here.
			if (url != null)
			{
				Channel.RunF(s => s.CancelMySqlBinFilesDownload(url)).GetValueOrThrow();
			}
		}
	}
}
