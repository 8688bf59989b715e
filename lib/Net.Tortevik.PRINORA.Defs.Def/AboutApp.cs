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
		/// Whether the application publishes its jobs' logs to the web service (the web log). It
		/// does; whether a job may is the web log subscription feature's decision.
		/// </summary>
		public static bool IsWebLogEnabled => true;
	}
}
