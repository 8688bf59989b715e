using System.Collections.Generic;
using System.Security;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.AppOptions.Language;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.AppOptions;

namespace Net.Tortevik.PRINORA.Context.Model.AppOptions
{
	/// <summary>
	/// The options of the app as its window edits them: automatic updates, error reports,
	/// statistics, the temporary folder, the language and the app's password are the service's
	/// (<see cref="GetAppOptionsCommand"/>, <see cref="SetAppOptionsCommand"/>); the language is
	/// also kept for the next start of the app, the password saved is this session's too.
	/// </summary>
	public class AppOptionsModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private bool _isAutoUpdateEnabled;
		private bool _isSendErrorReportEnabled;
		private bool _isUploadStatistic;
		private string _defaultTempFolder;
		private EnumModel<AppLanguage> _selectedLanguage = EnumModel<AppLanguage>.GetInstanse(AppLanguage.English);
		private bool _isAppPasswordEnabled;
		private SecureString _appPassword;

		/// <summary>
		/// With no channel, every call goes to the app's own channel, and a save also updates this
		/// session's password.
		/// </summary>
		public AppOptionsModel()
			: this(null)
		{
		}

		/// <param name="channel">The channel to the service; null: the app's.</param>
		public AppOptionsModel(DesktopChannelHandler channel)
		{
			_channel = channel;
			// The service's answer replaces every field.
			GetAppOptionsCommand = CommandFactory.Create(p => FromContract(Channel.RunF(s => s.GetAppOptions()).GetValueOrThrow()));
			SetAppOptionsCommand = CommandFactory.Create(p => Save());
		}

		public bool IsAutoUpdateEnabled
		{
			get { return _isAutoUpdateEnabled; }
			set { SetField(ref _isAutoUpdateEnabled, value); }
		}

		public bool IsSendErrorReportEnabled
		{
			get { return _isSendErrorReportEnabled; }
			set { SetField(ref _isSendErrorReportEnabled, value); }
		}

		public bool IsUploadStatistic
		{
			get { return _isUploadStatistic; }
			set { SetField(ref _isUploadStatistic, value); }
		}

		public string DefaultTempFolder
		{
			get { return _defaultTempFolder; }
			set { SetField(ref _defaultTempFolder, value); }
		}

		/// <summary>The languages the window offers.</summary>
		public IList<EnumModel<AppLanguage>> Languages => EnumModel<AppLanguage>.GetAll();

		public EnumModel<AppLanguage> SelectedLanguage
		{
			get { return _selectedLanguage; }
			// Null falls back to English, so ToContract can always read SelectedLanguage.Value.
			set { SetField(ref _selectedLanguage, value ?? EnumModel<AppLanguage>.GetInstanse(AppLanguage.English)); }
		}

		public bool IsAppPasswordEnabled
		{
			get { return _isAppPasswordEnabled; }
			set { SetField(ref _isAppPasswordEnabled, value); }
		}

		public SecureString AppPassword
		{
			get { return _appPassword; }
			set { SetField(ref _appPassword, value); }
		}

		public DelegateCommand GetAppOptionsCommand { get; }

		public DelegateCommand SetAppOptionsCommand { get; }

		/// <summary>
		/// Looked up at each call, so AppModel need not be ready when this model is built.
		/// </summary>
		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		public void FromContract(AppOptionsInfo info)
		{
			// A null info keeps the current values.
			if (info == null)
			{
				return;
			}
			IsAutoUpdateEnabled = info.IsAutoUpdateEnabled;
			IsSendErrorReportEnabled = info.IsSendErrorReportEnabled;
			IsUploadStatistic = info.IsUploadStatistic;
			DefaultTempFolder = info.DefaultTempFolder;
			SelectedLanguage = EnumModel<AppLanguage>.GetInstanse(LanguageCultureHelper.FromCode(info.Language));
			IsAppPasswordEnabled = info.IsAppPasswordEnabled;
			// A null password stays null.
			AppPassword = info.AppPassword?.ToSecureString();
		}

		public AppOptionsInfo ToContract()
		{
			return new AppOptionsInfo
			{
				IsAutoUpdateEnabled = IsAutoUpdateEnabled,
				IsSendErrorReportEnabled = IsSendErrorReportEnabled,
				IsUploadStatistic = IsUploadStatistic,
				DefaultTempFolder = DefaultTempFolder,
				Language = LanguageCultureHelper.ToCode(SelectedLanguage.Value),
				IsAppPasswordEnabled = IsAppPasswordEnabled,
				AppPassword = AppPassword?.ToPlainString()
			};
		}

		private void Save()
		{
			var info = ToContract();
			// The service's answer is loaded back, so the window shows what the service kept.
			FromContract(Channel.RunF(s => s.SetAppOptions(info)).GetValueOrThrow());
			// The language kept for the next start is the one sent, not the one in the answer.
			LanguageCultureHelper.SaveLanguageCode(info.Language);
			if (_channel == null)
			{
				// Only the model on the app's own channel touches the session's password, which is
				// null when the password is off.
				AppModel.Instance.AppPassword = IsAppPasswordEnabled ? AppPassword : null;
			}
		}
	}
}
