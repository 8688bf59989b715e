using System;
using System.Security;
using DorneDex.App.Context.Model.Common;

namespace DorneDex.App.Context.Model.App.Settings
{
	/// <summary>
	/// Protection page of the settings window: the app asks for a password when enabled. An
	/// enabled protection without a password is an error (the settings can't be saved).
	/// </summary>
	public class AppProtectionSettingsModel : DataModel
	{
		private bool _isEnabled;
		private SecureString _password;

		public AppProtectionSettingsModel(AppSettingsModel appSettings)
		{
			AppSettings = IsDesignMode ? appSettings : (appSettings ?? throw new ArgumentNullException(nameof(appSettings)));
		}

		public AppSettingsModel AppSettings { get; }

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				if (_isEnabled != value)
				{
					RaisePropertyChanging(nameof(IsEnabled));
					_isEnabled = value;
					RaisePropertyChanged(nameof(IsEnabled));
				}
			}
		}

		public SecureString Password
		{
			get => _password;
			set
			{
				if (!ReferenceEquals(_password, value))
				{
					RaisePropertyChanging(nameof(Password));
					_password = value;
					RaisePropertyChanged(nameof(Password));
				}
			}
		}

		protected override string DoGetError(string propertyName)
		{
			if (propertyName == nameof(Password) && IsEnabled && (Password == null || Password.Length == 0))
				return "A password is required when protection is enabled.";
			return base.DoGetError(propertyName);
		}
	}
}
