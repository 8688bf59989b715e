using System;
using System.Security;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using NLog;
using Net.Tortevik.DorneDex.Context.Communication;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App.Settings;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Model.Registration;
using DorneDex.App.Context.Model.Service;

namespace DorneDex.App.Context.Model.App
{
	/// <summary>
	/// The App Config's model, one per process (Instance): the machine and its registration, the
	/// NT service, the main space the window shows for the registration state, the settings
	/// window's model, and the app's end of the service process channel (subscribed while the
	/// service runs, so the service can ask the app to close before an update).
	/// </summary>
	public class AppModel : DataModel
	{
		private static readonly Lazy<AppModel> LazyInstance = new Lazy<AppModel>(() => new AppModel());

		private readonly object _channelLock = new object();
		private DuplexChannelFactory<IServiceProcess> _serviceProcessFactory;
		private bool _isSubscribed;

		private VersionModel _version;
		private string _title;
		private string _description;
		private EnumModel<AppCloseStatus> _closeStatus = AppCloseStatus.None;
		private IMainSpace _mainSpace;
		private string _updateToken;
		private string _warningUpdateMessage;
		private bool _isUpdateAvailable;
		private AppSettingsModel _appSettings;
		private SecureString _appPassword;
		private AsyncRelayCommand _unlockCommand;

		public AppModel()
		{
			Machine = new MachineModel();
			Machine.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(MachineModel.RegistrationStatus))
					MainSpace = SelectMainSpace(Machine.RegistrationStatus.Value, MainSpace);
			};
			NtService = new NtServiceModel(this);
			NtService.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(NtServiceModel.ServiceStatus))
					OnServiceStatusChanged(NtService.ServiceStatus?.Value);
			};
			CommandProcess = new CommandProcess();
		}

		public static AppModel Instance => LazyInstance.Value;

		public MachineModel Machine { get; }

		public NtServiceModel NtService { get; }

		/// <summary>
		/// The app's callback end of the service process channel.
		/// </summary>
		public CommandProcess CommandProcess { get; }

		/// <summary>
		/// Runs an action on the UI thread (App sets it); without one the action runs at once.
		/// </summary>
		public Action<Action> OnInvokeInDispatcher { get; set; }

		public VersionModel Version
		{
			get => _version;
			set => Set(ref _version, value, nameof(Version));
		}

		public string Title
		{
			get => _title;
			set => Set(ref _title, value, nameof(Title));
		}

		public string Description
		{
			get => _description;
			set => Set(ref _description, value, nameof(Description));
		}

		public EnumModel<AppCloseStatus> CloseStatus
		{
			get => _closeStatus;
			set => Set(ref _closeStatus, value ?? throw new ArgumentNullException(nameof(CloseStatus)), nameof(CloseStatus));
		}

		/// <summary>
		/// What the main window shows for the registration state (SelectMainSpace).
		/// </summary>
		public IMainSpace MainSpace
		{
			get => _mainSpace;
			set => Set(ref _mainSpace, value, nameof(MainSpace));
		}

		public string UpdateToken
		{
			get => _updateToken;
			set => Set(ref _updateToken, value, nameof(UpdateToken));
		}

		public string WarningUpdateMessage
		{
			get => _warningUpdateMessage;
			set => Set(ref _warningUpdateMessage, value, nameof(WarningUpdateMessage));
		}

		public bool IsUpdateAvailable
		{
			get => _isUpdateAvailable;
			set => Set(ref _isUpdateAvailable, value, nameof(IsUpdateAvailable));
		}

		/// <summary>
		/// The open settings window's model (null: none open).
		/// </summary>
		public AppSettingsModel AppSettings
		{
			get => _appSettings;
			set => Set(ref _appSettings, value, nameof(AppSettings));
		}

		/// <summary>
		/// The password of a protected app, sent with the account requests.
		/// </summary>
		public SecureString AppPassword
		{
			get => _appPassword;
			set => Set(ref _appPassword, value, nameof(AppPassword));
		}

		/// <summary>
		/// Password needed: takes the password typed in the main space as the app's password and
		/// loads the registration again with it.
		/// </summary>
		public AsyncRelayCommand UnlockCommand => _unlockCommand ?? (_unlockCommand = new AsyncRelayCommand(
			async (x, ct) =>
			{
				AppPassword = (MainSpace as AppPasswordNeededModel)?.Password;
				await this.LoadAsync(true, ct);
			},
			x => MainSpace is AppPasswordNeededModel passwordNeeded && !passwordNeeded.Password.IsNullOrEmpty()));

		public void InvokeInDispatcher(Action action)
		{
			var invoke = OnInvokeInDispatcher;
			if (invoke != null)
				invoke(action);
			else
				action();
		}

		/// <summary>
		/// The main space for a registration state; the current one is kept while it fits (so a
		/// reload or a running registration keeps what the user typed).
		/// </summary>
		public IMainSpace SelectMainSpace(RegistrationStatus status, IMainSpace current)
		{
			switch (status)
			{
				case RegistrationStatus.Unregistered:
				case RegistrationStatus.Registering:
					return current as AppRegistrationModel ?? new AppRegistrationModel(this, Machine.MachineName);
				case RegistrationStatus.Registered:
				case RegistrationStatus.Unregistering:
				case RegistrationStatus.EditMachineOrLicenseOrClose:
					return current as AppConfigurationModel ?? new AppConfigurationModel(this);
				case RegistrationStatus.PasswordNeeded:
				case RegistrationStatus.InvalidPassword:
					return current as AppPasswordNeededModel ?? new AppPasswordNeededModel(this, AppPassword);
				case RegistrationStatus.Loading:
					return current;
				case RegistrationStatus.Unknown:
				case RegistrationStatus.NtServiceOffline:
					return null;
				default:
					return current as AppErrorModel ?? new AppErrorModel(this);
			}
		}

		/// <summary>
		/// The app closes: leaves the service process channel.
		/// </summary>
		public void NotifyClose()
		{
			Unsubscribe();
			lock (_channelLock)
			{
				_serviceProcessFactory?.CloseClient(TimeSpan.FromSeconds(10));
				_serviceProcessFactory = null;
			}
		}

		private void OnServiceStatusChanged(ServiceControllerStatus? status)
		{
			if (status == ServiceControllerStatus.Running)
				Task.Run(() => Subscribe());
			else if (status == null || status == ServiceControllerStatus.Stopped || status == ServiceControllerStatus.StopPending)
				Task.Run(() => Unsubscribe());
		}

		private DuplexChannelFactory<IServiceProcess> GetServiceProcessFactory()
		{
			lock (_channelLock)
			{
				if (_serviceProcessFactory == null
					|| _serviceProcessFactory.State == CommunicationState.Faulted
					|| _serviceProcessFactory.State == CommunicationState.Closed)
				{
					_serviceProcessFactory?.Abort();
					_serviceProcessFactory = LocalChannels.CreateServiceProcessFactory(CommandProcess);
				}
				return _serviceProcessFactory;
			}
		}

		private void Subscribe()
		{
			try
			{
				GetServiceProcessFactory().Invoke(f => f.Subscribe(CommandProcess.ProcessId), true, 4, x => x * 1000);
				_isSubscribed = true;
			}
			catch (Exception ex)
			{
				Log.Warn(ex, nameof(Subscribe));
			}
		}

		private void Unsubscribe()
		{
			if (!_isSubscribed)
				return;
			try
			{
				_isSubscribed = false;
				GetServiceProcessFactory().Invoke(f => f.Unsubscribe(CommandProcess.ProcessId), false);
			}
			catch (Exception ex)
			{
				Log.Warn(ex, nameof(Unsubscribe));
			}
		}

		private void Set<T>(ref T field, T value, string propertyName)
		{
			if (Equals(field, value))
				return;
			RaisePropertyChanging(propertyName);
			field = value;
			RaisePropertyChanged(propertyName);
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
