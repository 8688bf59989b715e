using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Commands.Ext
{
	public static class JobStatusExt
	{
		/// <summary>A job's state from the service as the job list shows it.</summary>
		public static EnumModel<JobStatus> ToApplicationModel(this JobStatus status)
		{
			return EnumModel<JobStatus>.GetInstanse(status);
		}
	}
}
