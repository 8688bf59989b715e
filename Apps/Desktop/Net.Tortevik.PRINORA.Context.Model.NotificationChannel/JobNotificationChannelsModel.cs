using System.Collections.ObjectModel;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo;
using PRINORA.Channel.Contract.DataContract.Notification;

namespace Net.Tortevik.PRINORA.Context.Model.NotificationChannel
{
	/// <summary>The notification channels of a job (each saved with the job by its settings window).</summary>
	public class JobNotificationChannelsModel : ModelBase
	{
		public ObservableCollection<JobNotificationChannelItemModel> JobNotificationChannels { get; } = new ObservableCollection<JobNotificationChannelItemModel>();

		/// <summary>Takes the job's channels as the service gave them (LoadJobSettings).</summary>
		public void Load(JobInfoModel jobInfo, JobNotificationChannelInfo[] infos)
		{
			JobNotificationChannels.Clear();
			foreach (var info in infos ?? new JobNotificationChannelInfo[0])
			{
				JobNotificationChannels.Add(JobNotificationChannelItemModel.FromContract(jobInfo, info));
			}
		}
	}
}
