/*
 * A destination backup file with the database name, time and SQL backup type parsed from it;
 * BackupType turns that type into the selectors' byte code through ToByte.
 */
using System;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors.Ext;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors
{
	public class CleanupDestinationItem : ICleanupItem
	{
		public IDestinationFileInfo BackupFileInfo { get; set; }
		public SqlBackupType SqlBackupType { get; set; }
		public byte BackupType => SqlBackupType.ToByte();
		public string ObjectName { get; set; }
		public DateTime BackupAt { get; set; }
	}
}
