/*
 * Adapts a SQL backup file found at a destination to ICleanupItem, so the shared cleanup selectors
 * can sort it by name, date and a numeric type code.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Selectors
{
	#region using...

	using System;

	using global::Net.Tortevik.DorneDex.Destination.Core;
	using global::Net.Tortevik.DorneDex.Job.Business.Common.Job;
	using global::Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors;
	using Tortevik.NET.DorneDex.Job.Sql.Impl.Cleanup.Selectors.Ext;

	#endregion

	public class CleanupDestinationItem : ICleanupItem
	{
		public IDestinationFileInfo BackupFileInfo { get; set; }

		public SqlBackupType ObjectType { get; set; }

		public string ObjectName { get; set; }
		
		public DateTime BackupAt { get; set; }

		/// <summary>
		/// The code comes from ToByte, which throws InvalidEnumArgumentException for any type other
		/// than Full, FullCopy, Diff, LogTran or LogTranCopy.
		/// </summary>
		public byte BackupType { get { return ObjectType.ToByte(); } }
	}
}
