using Net.Tortevik.DorneDex.Tools;

namespace DorneDex.Destination.Dropbox.Business
{
	/// <summary>Gives the registered Dropbox app's data for a kind of program.</summary>
	public static class AppDataFactory
	{
		public static AppDataInfo CreateIntstanse(ApplicationType applicationType)
		{
			// The desktop apps and the service use the same registered app.
			return new AppDataInfo(AppData.AppName);
		}

		public sealed class AppDataInfo
		{
			internal AppDataInfo(string appName)
			{
				AppName = appName;
			}

			/// <summary>The app's name, which is also the app folder under the account's Apps folder.</summary>
			public string AppName { get; }
		}
	}
}
