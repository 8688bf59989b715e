/*
 * Loads and saves the data stored for one job and destination pair in the local database. Each
 * call opens a new RoutinesDatabaseHandler on the service context's handler and disposes it when
 * the call ends.
 */
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Trace;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Backup.Ext
{
	internal static class LocalDataExt
	{
		internal static JobDestinationDataInfo GetJobDestinationData(this ServiceContext serviceContext, int jobId, int destinationId)
		{
			JobDestinationDataInfo result;
			using (RoutinesDatabaseHandler handler = new RoutinesDatabaseHandler(serviceContext.Handler))
			{
				result = handler.LoadJobDestinationData(jobId, destinationId);
			}
			// The result is returned only after the using block has disposed the handler.
			return result;
		}

		internal static void SetJobDestinationData(this ServiceContext serviceContext, int jobId, int destinationId,
			JobDestinationDataInfo jobDestinationData)
		{
			using (RoutinesDatabaseHandler handler = new RoutinesDatabaseHandler(serviceContext.Handler))
			{
				handler.SaveJobDestinationData(jobId, destinationId, jobDestinationData);
			}
		}
	}
}
