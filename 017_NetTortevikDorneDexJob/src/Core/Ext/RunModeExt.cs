/*
 * Maps a job's RunMode to the log-side BackupMode; any value other than Manually, Schedule or Cli
 * maps to default(BackupMode), the zero value.
 */
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Core.Ext
{
	internal static class RunModeExt
	{
		public static BackupMode ToBackupMode( this RunMode mode )
		{
			switch( mode )
			{
				case RunMode.Manually:
					return BackupMode.Manually;

				case RunMode.Schedule:
					return BackupMode.Schedule;

				case RunMode.Cli:
					return BackupMode.Cli;

				default:
					return default( BackupMode );
			}
		}
	}
}
