/*
 * Fixed timing and file-name settings for the watchdog; both Survey timeouts are in milliseconds
 * (5 and 60 minutes), while SurveyTimeoutSec is the loop's pause in seconds.
 */
namespace DorneDex.WatchDogService
{
	public static class Def
	{
		public const int SurveyTimeoutSec = 5;

		public const long SurveyTargetServiceCheckTimeout = 5 * 1000 * 60;

		public const long SurveyTargetServiceUpdateTimeout = 60 * 1000 * 60;

		public const string TargetServiceProcessName = "DorneDex.Service";

		public const string TargetServiceFileName = "DorneDex.Service.exe";

		public const string WyUpdateFileName = "wyUpdate.exe";

		public static string ThisAppName => TargetServiceProvider.AppName + " (Watchdog)";
	}
}
