/*
 * Converts job end results and their status enums between the Log.Trace types and the web JobTrace
 * types, copying the exception message as is.
 */
using Trace = Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Web.Client.JobTrace;

namespace Net.Tortevik.DorneDex.Web.Client.Model.Ext
{
	public static class JobEndExt
	{
		public static JobEndResult ToWebData(this Trace.JobEndResult endResult)
		{
			var jobEndResult = new JobEndResult
			{
				StatusResult = ToWebData(endResult.StatusResult),
				ExceptionMessage = endResult.ExceptionMessage
			};

			return jobEndResult;
		}

		public static Trace.JobEndResult ToServiceData(this JobEndResult endResult)
		{
			var jobEndResult = new Trace.JobEndResult
			{
				StatusResult = ToServiceData(endResult.StatusResult),
				ExceptionMessage = endResult.ExceptionMessage
			};

			return jobEndResult;
		}

		public static JobEndStatusResult ToWebData(this Trace.JobEndStatusResult statusResult)
		{
			// A plain enum cast maps values by number, not by name, and a number with no matching
			// member passes through unchanged.
			return (JobEndStatusResult)statusResult;
		}

		public static Trace.JobEndStatusResult ToServiceData(this JobEndStatusResult statusResult)
		{
			return (Trace.JobEndStatusResult)statusResult;
		}
	}
}
