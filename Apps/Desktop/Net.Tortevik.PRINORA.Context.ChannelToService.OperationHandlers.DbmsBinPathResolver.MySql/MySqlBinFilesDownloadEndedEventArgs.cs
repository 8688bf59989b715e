using System;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.DbmsBinPathResolver.MySql
{
	/// <summary>How the service's download of the MySQL tools ended, and where they are (on success).</summary>
	public class MySqlBinFilesDownloadEndedEventArgs : EventArgs
	{
		public MySqlBinFilesDownloadEndedEventArgs(string downloadUrl, ActionResult result, string errorMessage, string binPath)
		{
			DownloadUrl = downloadUrl;
			Result = result;
			ErrorMessage = errorMessage;
			BinPath = binPath;
		}

		public string DownloadUrl { get; }

		public ActionResult Result { get; }

		public string ErrorMessage { get; }

		public string BinPath { get; }
	}
}
