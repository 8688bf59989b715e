/*
 * Reads three cloud SQL timeouts in seconds (short, long and database lock) from the settings file
 * through CustomTimeoutsHelper. A value whose node is missing falls back to its CloudDatabaseDefs
 * constant, and any exception resets all three to those constants.
 */
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools.Timeouts;
using System;
using NLog;

namespace Tortevik.NET.DorneDex.Job.Sql.Business.Helpers
{
	public static class CloudDatabaseHelper
	{
		/// <summary>
		/// All three out values are assigned on every path, so callers always get usable numbers.
		/// </summary>
		public static void LoadCloudTimeout( out int longTimeotSec, out int shortTimeoutSec, out int dbLockTimeoutSec )
		{
			Log.Debug( nameof( LoadCloudTimeout ) );
			
		try
			{
				CustomTimeoutsHelper timeoutsHelper = new CustomTimeoutsHelper( ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath() );
				// Each value is looked up under the TimeoutConfiguration and CloudSql nodes, by
				// the names Short, Long and DatabaseLock.
				string shortTimeoutXPath = CustomTimeoutsHelper.CombineNodes( "TimeoutConfiguration", "CloudSql", "Short" );
				if( !timeoutsHelper.TryGet( shortTimeoutXPath, out shortTimeoutSec ) )
				{
					shortTimeoutSec = CloudDatabaseDefs.ShortOperationTimeoutSec;
				}

				string longTimeoutXPath = CustomTimeoutsHelper.CombineNodes( "TimeoutConfiguration", "CloudSql", "Long" );
				if( !timeoutsHelper.TryGet( longTimeoutXPath, out longTimeotSec ) )
				{
					longTimeotSec = CloudDatabaseDefs.LongOperationTimeoutSec;
				}

				string dbLockTimeoutXPath = CustomTimeoutsHelper.CombineNodes( "TimeoutConfiguration", "CloudSql", "DatabaseLock" );
				if( !timeoutsHelper.TryGet( dbLockTimeoutXPath, out dbLockTimeoutSec ) )
				{
					dbLockTimeoutSec = CloudDatabaseDefs.DatabaseLockTimeout;
				}
			}
			catch( Exception ex )
			{
				Log.Error( ex, nameof( LoadCloudTimeout ) );
				// Values already read before the failure are discarded too, so the three never mix
				// configured and default values.
				longTimeotSec = CloudDatabaseDefs.LongOperationTimeoutSec;
				shortTimeoutSec = CloudDatabaseDefs.ShortOperationTimeoutSec;
				dbLockTimeoutSec = CloudDatabaseDefs.DatabaseLockTimeout;
			}

			Log.Debug( $"{nameof( LoadCloudTimeout )}. LongTimeout: \"{longTimeotSec}\", ShortTimeouSec: \"{shortTimeoutSec}\"" );
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
