using System;
using PRINORA.Channel.Contract.DataContract.DbmsBinPathResolver.MySql;

namespace Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.DbmsBinPathResolver.MySql
{
	/// <summary>How far the service's download of the MySQL tools (by its address) has gone.</summary>
	public class MySqlBinFilesDownloadProgressEventArgs : EventArgs
	{
		public MySqlBinFilesDownloadProgressEventArgs(string downloadUrl, double percent, MySqlBinFilesDownloadStage stage)
		{
			DownloadUrl = downloadUrl;
			Percent = percent;
			Stage = stage;
		}

		public string DownloadUrl { get; }

		public double Percent { get; }

		public MySqlBinFilesDownloadStage Stage { get; }
	}
}
