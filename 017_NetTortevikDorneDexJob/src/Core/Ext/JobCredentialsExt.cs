/*
 * Deserializes the job credentials and the database connection held as serialized strings in a
 * JobCredentialsShortInfo, using one XDataSerializer for both.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.ClientContent;
using DorneDex.Destination.Provider.Data;

namespace Net.Tortevik.DorneDex.Job.Core.Ext
{
	public static class JobCredentialsExt
	{
		public static void Extract<TDatabaseConnectionInfo>( this JobCredentialsShortInfo jobCredentialsInfo,
			out JobCredentials jobCredentials, out TDatabaseConnectionInfo sqlConnection )
			where TDatabaseConnectionInfo : IDatabaseConnectionInfo
		{
			using( var serializer = new XDataSerializer( true ) )
			{
				// Null or empty strings are not deserialized: credentials become null and the
				// connection becomes default for its type.
				jobCredentials = string.IsNullOrEmpty( jobCredentialsInfo.JobCredentials )
					? null : serializer.Load<JobCredentials>( jobCredentialsInfo.JobCredentials );
				sqlConnection  = !string.IsNullOrEmpty( jobCredentialsInfo.SqlConnection )
					                 ? serializer.Load<TDatabaseConnectionInfo>( jobCredentialsInfo.SqlConnection )
					                 : default( TDatabaseConnectionInfo );
			}

			// A connection without a server takes the short info's Name, e.g. an empty Server with
			// Name "srv1" ends up as "srv1"; a non-empty Server is left alone.
			if( sqlConnection != null && string.IsNullOrEmpty( sqlConnection.Server ) &&
			    !string.IsNullOrEmpty( jobCredentialsInfo.Name ) )
				sqlConnection.Server = jobCredentialsInfo.Name;
		}
	}
}
