namespace Net.Tortevik.PRINORA.Defs.Def
{
	/// <summary>
	/// Facts about the applications of the product that do not change while they run.
	/// </summary>
	public static class AboutApp
	{
		/// <summary>
		/// The release stage of an application. Every application of this build is a release; the
		/// stage is fixed in the build and no setting changes it, since checks depend on it.
		/// </summary>
		public static Stage GetAppStage(ApplicationType applicationType)
		{
			return Stage.Release;
		}

		/// <summary>
		/// Whether this build of the application has the web log at all (publishing its jobs' logs
		/// to the web service). Its callers use it as a fact of the build, apart from the licence:
		/// off, SendToWebLog answers IsSupported = false (not an error), the collector queries
		/// nothing and the jobs' PublishWebLog option is null; on, the licence decides through
		/// WebLogHandler.IsAllowed (the web log subscription feature), and the address follows the
		/// licence or the ServiceHomePage setting. This build holds the whole web log path (the
		/// collector, the licence's WebLogUri and feature, the job option whose default is on), so
		/// it is on; being fixed, no setting or key can turn a licence check on or off through it.
		/// </summary>
		public static bool IsWebLogEnabled => true;
	}
}
