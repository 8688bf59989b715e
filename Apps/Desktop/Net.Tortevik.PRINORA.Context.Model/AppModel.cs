using System;
using System.Security;
using Net.Tortevik.PRINORA.Context.Model.Ads;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;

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
