using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.DbmsBinPathResolver.MySql;
using Net.Tortevik.PRINORA.Context.Model.Job.Controllers;

namespace Net.Tortevik.PRINORA.Context.Model
{
	/// <summary>
	/// What joins the app's model to the service: the desktop channel, with the app's callback.
	/// The app's id (given to the callback) is new for each run.
	/// </summary>
	public class AppController : IDisposable
	{
		public AppController()
			: this(new DesktopChannelHandler(new DesktopAppServiceCallback(Guid.NewGuid().ToString("N"))))
		{
		}

		public AppController(DesktopChannelHandler channelHandler)
		{
			ChannelHandler = channelHandler ?? throw new ArgumentNullException(nameof(channelHandler));
			MySqlBinFilesDownloadController = new MySqlBinFilesDownloadController(channelHandler.Callback);
			JobsController = new JobsController(channelHandler);
			UpdateController = new UpdateController(channelHandler);
			LongRequestChannelHandler = new DesktopChannelHandler(channelHandler.Callback);
		}

		public JobsController JobsController { get; }

		public UpdateController UpdateController { get; }

		/// <summary>A second channel to the service, for calls that take long (the main channel stays free meanwhile).</summary>
		public DesktopChannelHandler LongRequestChannelHandler { get; }

		public MySqlBinFilesDownloadController MySqlBinFilesDownloadController { get; }

		public DesktopChannelHandler ChannelHandler { get; }

		public void Dispose()
		{
			ChannelHandler.Dispose();
			LongRequestChannelHandler.Dispose();
		}
	}
}
