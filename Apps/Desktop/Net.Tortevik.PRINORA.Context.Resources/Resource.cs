using System.Globalization;
using System.Resources;

namespace Net.Tortevik.PRINORA.Context.Resources
{
	/// <summary>
	/// The texts of the desktop app's windows and messages (Resource.resx beside this file),
	/// in the language of the UI culture unless <see cref="Culture"/> says otherwise.
	/// </summary>
	public static class Resource
	{
		private static ResourceManager _resourceManager;

		/// <summary>
		/// Built on first use. There is no lock, so two threads at once may each build one.
		/// </summary>
		public static ResourceManager ResourceManager =>
			_resourceManager ?? (_resourceManager = new ResourceManager("Net.Tortevik.PRINORA.Context.Resources.Resource", typeof(Resource).Assembly));

		/// <summary>
		/// Null means each lookup uses the current UI culture.
		/// </summary>
		public static CultureInfo Culture { get; set; }

		/// <summary>
		/// Each key is the property's own name, so renaming a property means renaming its resource
		/// too. A missing key reads null.
		/// </summary>
		public static string Exc_NoSqlConnectionMessage => ResourceManager.GetString(nameof(Exc_NoSqlConnectionMessage), Culture);

		public static string Ui_AllFilesFilter => ResourceManager.GetString(nameof(Ui_AllFilesFilter), Culture);

		public static string Ui_ApplicationLocalSettingsLoadError2 => ResourceManager.GetString(nameof(Ui_ApplicationLocalSettingsLoadError2), Culture);

		public static string Ui_ConnectionSuccessfulMessage => ResourceManager.GetString(nameof(Ui_ConnectionSuccessfulMessage), Culture);

		public static string Ui_DestinationProgressBarHeader => ResourceManager.GetString(nameof(Ui_DestinationProgressBarHeader), Culture);

		public static string Ui_Enum_FtpProtocol_Sftp => ResourceManager.GetString(nameof(Ui_Enum_FtpProtocol_Sftp), Culture);

		public static string Ui_FileTooLargeErrorMessage1 => ResourceManager.GetString(nameof(Ui_FileTooLargeErrorMessage1), Culture);

		public static string Ui_JobItemNotFoundErrorMessage => ResourceManager.GetString(nameof(Ui_JobItemNotFoundErrorMessage), Culture);

		public static string Ui_JobNotFoundErrorMessage => ResourceManager.GetString(nameof(Ui_JobNotFoundErrorMessage), Culture);

		public static string Ui_JobSettingsIsNullErrorMessage => ResourceManager.GetString(nameof(Ui_JobSettingsIsNullErrorMessage), Culture);

		public static string Ui_LoadingLabel => ResourceManager.GetString(nameof(Ui_LoadingLabel), Culture);

		public static string Ui_MySqlBinFilesDownloadFailedTitle => ResourceManager.GetString(nameof(Ui_MySqlBinFilesDownloadFailedTitle), Culture);

		public static string Ui_NotExistPrinoraMigrationMessage => ResourceManager.GetString(nameof(Ui_NotExistPrinoraMigrationMessage), Culture);

		public static string Ui_NotificationChannelDisabledByLicenseInfo3 => ResourceManager.GetString(nameof(Ui_NotificationChannelDisabledByLicenseInfo3), Culture);

		public static string Ui_PathToMySQLBinFolderLabel => ResourceManager.GetString(nameof(Ui_PathToMySQLBinFolderLabel), Culture);

		public static string Ui_PathToPostgreSQLBinFolderLabel => ResourceManager.GetString(nameof(Ui_PathToPostgreSQLBinFolderLabel), Culture);

		public static string Ui_PostgresqlChangeDatabaseContext => ResourceManager.GetString(nameof(Ui_PostgresqlChangeDatabaseContext), Culture);

		public static string Ui_SavingLabel => ResourceManager.GetString(nameof(Ui_SavingLabel), Culture);

		public static string Ui_SqlScriptAfterHint => ResourceManager.GetString(nameof(Ui_SqlScriptAfterHint), Culture);

		public static string Ui_SqlScriptAfterHintWithoutSqlVar => ResourceManager.GetString(nameof(Ui_SqlScriptAfterHintWithoutSqlVar), Culture);

		public static string Ui_SqlScriptHint => ResourceManager.GetString(nameof(Ui_SqlScriptHint), Culture);

		public static string Ui_SqlScriptHintWithoutSqlVar => ResourceManager.GetString(nameof(Ui_SqlScriptHintWithoutSqlVar), Culture);

		public static string Ui_SqlTestFailedMessage2 => ResourceManager.GetString(nameof(Ui_SqlTestFailedMessage2), Culture);

		public static string Ui_SqlTestSuccessfullyMessage1 => ResourceManager.GetString(nameof(Ui_SqlTestSuccessfullyMessage1), Culture);

		public static string Ui_StartEmptyDbListErrorMessage => ResourceManager.GetString(nameof(Ui_StartEmptyDbListErrorMessage), Culture);

		public static string Ui_StartEmptyDestinationAndDestinationListErrorMessage => ResourceManager.GetString(nameof(Ui_StartEmptyDestinationAndDestinationListErrorMessage), Culture);

		public static string Ui_StartEmptyDestinationListErrorMessage => ResourceManager.GetString(nameof(Ui_StartEmptyDestinationListErrorMessage), Culture);

		public static string Ui_TestEmailLabel => ResourceManager.GetString(nameof(Ui_TestEmailLabel), Culture);

		public static string Ui_TestEmailSuccessMessage => ResourceManager.GetString(nameof(Ui_TestEmailSuccessMessage), Culture);

		public static string Ui_UpgradeByReasonMessage1 => ResourceManager.GetString(nameof(Ui_UpgradeByReasonMessage1), Culture);
	}
}
