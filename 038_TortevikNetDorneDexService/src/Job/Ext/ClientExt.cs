/*
 * Converts a web job summary into the local one, building JobId with 0 as the first argument and
 * the web JobId as the second.
 */
namespace Tortevik.Net.DorneDex.Service.Job.Ext
{
	public static class ClientExt
	{
		public static global::Net.Tortevik.DorneDex.Log.Job.JobShortInfo ToLocalData(this global::Net.Tortevik.DorneDex.Web.Client.BackupLog.JobShortInfo info)
		{
			return new global::Net.Tortevik.DorneDex.Log.Job.JobShortInfo
			{
				ClientId = info.ClientId,
				JobId = new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(0, info.JobId),
				JobName = info.JobName,
				JobVersion = info.JobVersion
			};
		}
	}
}
