/*
 * Restore options with no status message, carrying custom scripts and local database move
 * settings; DisconnectAllApps is marked obsolete as an error, so any use of it fails to compile.
 */
using System;
using Net.Tortevik.DorneDex.Messages.Data.Restore;

namespace Net.Tortevik.DorneDex.Job.Business.Interface.Restore
{
	/// <summary>
	/// Restore options that depend on Restore.
	/// </summary>
	public class CommonRestoreOptions : IRestoreOptions
	{
		[Obsolete("Always true", true)]
		public bool DisconnectAllApps { get; }

		public string StatusMessage => null;

		public RestoreDataInfo.CustomScripts CustomScripts { get; set; }

		public RestoreDataInfo.LocalSqlServerDatabaseMoveSettings LocalSqlServerSettings { get; set; }
	}
}
