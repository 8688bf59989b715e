using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.DbmsBinPathResolver.MySql;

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
		}

		public MySqlBinFilesDownloadController MySqlBinFilesDownloadController { get; }

		public DesktopChannelHandler ChannelHandler { get; }

		public void Dispose()
		{
			ChannelHandler.Dispose();
		}
	}
}
