using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Controllers
{
	/// <summary>
	/// Follows the service's callback for runs started by hand: a run started from this app (the
	/// key it gave is its subscription id) is raised as <see cref="JobRunningThatUserClicked"/>.
	/// </summary>
	public class JobsController
	{
		private readonly DesktopChannelHandler _channel;

		public JobsController(DesktopChannelHandler channel)
		{
			_channel = channel ?? throw new ArgumentNullException(nameof(channel));
			channel.Callback.Notified += OnNotified;
		}

		public event EventHandler<BackupRoutedEventArgs> JobRunningThatUserClicked;

		private void OnNotified(object sender, CallbackEventArgs e)
		{
			if (e.Name == nameof(DesktopAppServiceCallback.NotifyJobStartedManually) && e.Args.Length == 4
			    && Equals(e.Args[0] as string, _channel.SubscriptionId))
			{
				JobRunningThatUserClicked?.Invoke(this, new BackupRoutedEventArgs((int)e.Args[1], (long)e.Args[2], (JobStartManuallyResultState)e.Args[3]));
			}
		}
	}
}
