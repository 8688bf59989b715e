/*
 * Builds the watchdog service name by appending " Watchdog" to NtServiceName.
 */
namespace Net.Tortevik.DorneDex.Provider.Business.Ext
{
	public static class ProviderExt
	{
		public static string GetWatchdogNtServiceName(this IEnvironmentInfo environmentInfo)
		{
			return environmentInfo.NtServiceName + " Watchdog";
		}
	}
}
