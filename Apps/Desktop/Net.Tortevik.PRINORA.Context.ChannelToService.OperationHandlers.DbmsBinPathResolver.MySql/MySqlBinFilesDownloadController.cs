using System;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.DbmsBinPathResolver.MySql
{
	/// <summary>Hands on the service's news of MySQL tools downloads (from the desktop channel's callback) as events.</summary>
	public class MySqlBinFilesDownloadController
	{
		public MySqlBinFilesDownloadController(DesktopAppServiceCallback callback)
		{
			// The callback keeps this controller alive as long as the callback itself lives. The
			// events come on the channel's thread.
			callback.Notified += OnNotified;
		}

		public event EventHandler<MySqlBinFilesDownloadProgressEventArgs> DownloadProgress;

		public event EventHandler<MySqlBinFilesDownloadEndedEventArgs> DownloadEnded;

		private void OnNotified(object sender, CallbackEventArgs e)
		{
			// The casts follow the argument order of DesktopAppServiceCallback's methods, and a
			// type mismatch throws. Names not listed are ignored.
			switch (e.Name)
			{
				// A start is reported as progress at 0 with the default stage.
				case "MySqlBinFilesDownloadStarted":
					DownloadProgress?.Invoke(this, new MySqlBinFilesDownloadProgressEventArgs((string)e.Args[0], 0d, default(MySqlBinFilesDownloadStage)));
					break;
				case "MySqlBinFilesDownloadProgress":
					DownloadProgress?.Invoke(this, new MySqlBinFilesDownloadProgressEventArgs((string)e.Args[0], (double)e.Args[1], (MySqlBinFilesDownloadStage)e.Args[2]));
					break;
				case "MySqlBinFilesDownloadEnded":
					DownloadEnded?.Invoke(this, new MySqlBinFilesDownloadEndedEventArgs((string)e.Args[0], (ActionResult)e.Args[1], (string)e.Args[2], (string)e.Args[3]));
					break;
			}
		}
	}
}
