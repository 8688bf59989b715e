using System;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Ext
{
	/// <summary>What a restore asks of the connection to the server it restores to.</summary>
	internal static class DatabaseConnectionInfoExt
	{
		/// <summary>
		/// The connection as it is stored (its XML, the protected properties encrypted), for the
		/// restore's record; an error making it is added to error and gives null.
		/// </summary>
		public static string GetStoredDatabaseConnection(this IDatabaseConnectionInfo connectionInfo, ref Exception error)
		{
			if (connectionInfo == null)
			{
				return null;
			}

			try
			{
				return XDataSerializer.SerializeInstance(connectionInfo);
			}
			catch (Exception ex)
			{
				error = (error == null) ? ex : new AggregateException(error, ex);
				return null;
			}
		}

		/// <summary>The server's folder for backup files.</summary>
		public static string GetBackupFolder(this IDatabaseConnectionInfo connectionInfo)
		{
			return connectionInfo.GetBackupFolder(string.Empty);
		}
	}
}
