/*
 * Asks the registered job-run-info providers in the order they were added and returns the first
 * non-null answer.
 */
using System;
using System.Linq;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core
{
	public static class CommonRunInfoSource
	{
		public static Func<IJobRunInfo> RequestJobRunInfo { get; set; } 

		public static IJobRunInfo GetJobRunInfo()
		{
			IJobRunInfo jobRunInfo = null;
			var requestJobRunInfo = RequestJobRunInfo;
			if (requestJobRunInfo != null)
			{
				// Each provider is invoked on its own, because invoking the combined delegate
				// directly would return only the last provider's result.
				foreach (Func<IJobRunInfo> jobInfoSourceDelegate in requestJobRunInfo.GetInvocationList().Cast<Func<IJobRunInfo>>())
				{
					jobRunInfo = jobInfoSourceDelegate.Invoke();
					if (jobRunInfo != null)
						break;
				}
			}

			// Returns null when no provider is set or every provider returns null.
			return jobRunInfo;
		}
	}
}
