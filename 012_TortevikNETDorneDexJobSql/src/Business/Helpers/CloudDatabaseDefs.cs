namespace Tortevik.NET.DorneDex.Job.Sql.Business.Helpers
{
	/// <summary>
	/// Defaults used when the settings file gives no cloud timeout values. All values are in
	/// seconds.
	/// </summary>
	internal static class CloudDatabaseDefs
	{
		internal const int ShortOperationTimeoutSec = 300;
		internal const int LongOperationTimeoutSec = 60 * 60 * 12;	//	12 hours
		internal const int DatabaseLockTimeout = 60;	//	1 minute

		/// <summary>
		/// Fragments of error messages that are treated as meaning the cloud database is not
		/// currently reachable.
		/// </summary>
		internal static string[] KnowNotAvailableErrors = new[] {
			 "is not currently available",	//	The testdb2 database is not currently available. Please retry the connection later. If the problem persists, contact customer support, and provide them the session tracing ID of '00000000-0000-0000-0000-000000000000'.
			 "The login failed",	//	The login failed.
			 "##MS_InstanceCertificate##",
			 "Login failed",	//	Login failed for user.

			 "SQL71501", // Update to db schema require.
			};
		}
}
