/*
 * Builds notification content for a channel, either as a test message or as a job report from the
 * service context and job end info.
 */
using Net.Tortevik.DorneDex.Log.Notification;
using Net.Tortevik.DorneDex.Log.Trace;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification
{
    internal interface INotificationContentGenerator
    {
        NotificationContent CreateTestContent(NotificationChannelDataInfo channelData);

        NotificationContent CreateJobReportContent(ServiceContext serviceContext, NotificationChannelDataInfo channelData, JobEndInfo endInfo);
    }
}
