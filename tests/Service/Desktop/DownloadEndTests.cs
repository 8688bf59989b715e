using System;
using Net.Tortevik.DorneDex.Log.Download;
using PRINORA.Channel.Contract.DataContract.Enum;
using Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService.Handler.Ext;
using Xunit;

namespace Tests.Service.Desktop
{
	/// <summary>
	/// How the local channels translate the service's download and backup codes for the desktop
	/// apps: the end of a download session, and a stored backup-type code.
	/// </summary>
	public class DownloadEndTests
	{
		[Theory]
		[InlineData(DownloadStatus.Completed, EndDownloadStatus.Success)]
		[InlineData(DownloadStatus.Error, EndDownloadStatus.Fail)]
		[InlineData(DownloadStatus.Canceled, EndDownloadStatus.Cancel)]
		public void AnEndedDownload_IsToldAsItsEnd(DownloadStatus status, EndDownloadStatus expected)
		{
			Assert.Equal(expected, status.ToDescktopEndInfo());
		}

		[Theory]
		[InlineData(DownloadStatus.Created)]
		[InlineData(DownloadStatus.InProgress)]
		public void ADownloadNotEnded_HasNoEndToTell(DownloadStatus status)
		{
			Assert.Throws<ArgumentOutOfRangeException>(() => status.ToDescktopEndInfo());
		}

		[Theory]
		[InlineData(1, 'f')]
		[InlineData(2, 'd')]
		[InlineData(3, 't')]
		[InlineData(4, 'F')]
		[InlineData(0, 'F')]
		public void BackupTypeCodes_AreTheLogsLetters(byte code, char expected)
		{
			Assert.Equal(expected, code.ToBackupType());
		}
	}
}
