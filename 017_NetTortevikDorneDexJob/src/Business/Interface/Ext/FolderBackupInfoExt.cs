/*
 * A folder backup counts as enabled when Enabled is true or unset and at least one folder is
 * listed.
 */
using System.Linq;

namespace Net.Tortevik.DorneDex.Job.Business.Interface.Ext
{
	public static class FolderBackupInfoExt
	{
		public static bool ActualEnabled(this IFolderBackupInfo folderBackupInfo)
		{
			return (folderBackupInfo.Enabled ?? true) && folderBackupInfo.Folders.Any();
		}
	}
}
