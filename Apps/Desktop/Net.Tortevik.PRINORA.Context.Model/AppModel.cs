using System;
using System.Security;
using Net.Tortevik.DorneDex.Provider.Business;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.PRINORA.Context.Model.Ads;
using Net.Tortevik.PRINORA.Context.Model.CommonSettings;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.Job.Common;
using Net.Tortevik.PRINORA.Context.Model.NotificationChannel;
using Net.Tortevik.PRINORA.Context.Model.Tools.Service;
using System.Windows;

namespace Net.Tortevik.PRINORA.Context.Model
{
	/// <summary>
	/// The model of the desktop app, one per process (<see cref="Instance"/>): the windows bind to
	/// it, and its commands reach the service through <see cref="AppController"/>.
	/// </summary>
	public class AppModel : ModelBase
	{
		private static readonly Lazy<AppModel> LazyInstance = new Lazy<AppModel>(() => new AppModel(new AppController()));
		private bool _isLoaded;

		public AppModel(AppController appController)
		{
			AppController = appController ?? throw new ArgumentNullException(nameof(appController));
			Ads = new AdsModel(appController);
			JobItems = new JobItemsModel(appController.ChannelHandler);
			LicenseState = new LicenseStateModel(appController.ChannelHandler);
			NotificationChannelTypes = new NotificationChannelTypesModel(() => LicenseState.Info?.LicenseType);
			LicenseState.PropertyChanged += (s, e) => NotificationChannelTypes.Refresh();
			JobCommonSettings = new JobCommonSettingsModel(appController.ChannelHandler);
			DownAlert = new DownAlertModel(appController.ChannelHandler);
			ServiceMonitor = new ServiceMonitorModel();
			UpdateCheck = new UpdateCheckModel(appController.UpdateController, appController.ChannelHandler);
			appController.ChannelHandler.Callback.Notified += (s, e) =>
			{
				switch (e.Name)
				{
					case "UpdateLicense":
						LicenseState.Take(e.Args[0] as global::PRINORA.Channel.Contract.DataContract.License.LicenseInfo);
						break;
					case "ErrorChangeDownAlertState":
						DownAlert.Take(new global::PRINORA.Channel.Contract.DataContract.DownAlert.DownAlertInfo { IsActiveDownAlert = (bool)e.Args[1], DownAlertEmailList = e.Args[2] as string });
						ShowUserMessage(e.Args[0] as string, MessageBoxImage.Warning);
						break;
				}
			};
		}

		/// <summary>A message for the user (the main window shows it).</summary>
		public event EventHandler<UserMessageEventArgs> OnUserMessage;

		public LicenseStateModel LicenseState { get; }

		/// <summary>The kinds of notification channel a job can get, as the licence allows them.</summary>
		public NotificationChannelTypesModel NotificationChannelTypes { get; }

		public IProductProvider ProductProvider => ProductInfo.ProductProvider;

		public JobCommonSettingsModel JobCommonSettings { get; }

		public DownAlertModel DownAlert { get; }

		public ServiceMonitorModel ServiceMonitor { get; }

		public UpdateCheckModel UpdateCheck { get; }

		public void ShowUserMessage(string message, MessageBoxImage image)
		{
			if (!string.IsNullOrEmpty(message))
			{
				OnUserMessage?.Invoke(this, new UserMessageEventArgs(message, image));
			}
		}

		public static AppModel Instance => LazyInstance.Value;

		/// <summary>Set from the command line (-ignoreStatusService): the app does not watch the service's state.</summary>
		public static bool IgnoreStatusService { get; set; }

		public AppController AppController { get; }

		public AdsModel Ads { get; }

		/// <summary>The job list.</summary>
		public JobItemsModel JobItems { get; }

		/// <summary>The app's password the user entered in this session (the service asks for it to show protected jobs).</summary>
		public SecureString AppPassword { get; set; }

		public bool IsLoaded
		{
			get { return _isLoaded; }
			set { SetField(ref _isLoaded, value); }
		}

		/// <summary>Tells the service that the app closes, and closes the channel.</summary>
		public void NotifyClose()
		{
			try
			{
				AppController.ChannelHandler.Unsubscribe();
			}
			finally
			{
				AppController.Dispose();
			}
		}
	}
}
