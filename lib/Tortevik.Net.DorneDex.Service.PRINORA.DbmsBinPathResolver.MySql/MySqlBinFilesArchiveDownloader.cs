using System;
using System.IO;
using System.Net;
using System.Threading;
using NLog;

namespace Tortevik.Net.DorneDex.Service.PRINORA.DbmsBinPathResolver.MySql
{
	/// <summary>
	/// Downloads an archive of the MySQL/MariaDB tools (an address of the download catalog: http,
	/// https or file) to a local file, reporting the percent done as it goes.
	/// </summary>
	public class MySqlBinFilesArchiveDownloader
	{
		private const int BufferSize = 81920;

		/// <summary>The percent done (0 to 100); reported only when the size is known.</summary>
		public event Action<double> ProgressChanged;

		/// <summary>
		/// Downloads url into filePath (replacing it). A cancel stops the transfer with an
		/// OperationCanceledException and the partial file stays for the caller to remove.
		/// </summary>
		public void Download(string url, string filePath, CancellationToken cancellationToken)
		{
			Log.Debug("{0}. Begin. Url: \"{1}\"; FilePath: \"{2}\".", nameof(Download), url, filePath);
			cancellationToken.ThrowIfCancellationRequested();

			var request = WebRequest.Create(new Uri(url));
			using (cancellationToken.Register(request.Abort))
			{
				try
				{
					using (var response = request.GetResponse())
					using (var source = response.GetResponseStream())
					using (var target = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
					{
						long total = response.ContentLength;
						long done = 0;
						int lastPercent = -1;
						var buffer = new byte[BufferSize];
						int read;
						while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
						{
							cancellationToken.ThrowIfCancellationRequested();
							target.Write(buffer, 0, read);
							done += read;
							if (total > 0)
							{
								int percent = (int)(done * 100 / total);
								if (percent != lastPercent)
								{
									lastPercent = percent;
									ProgressChanged?.Invoke(percent);
								}
							}
						}
					}
				}
				catch (WebException) when (cancellationToken.IsCancellationRequested)
				{
					throw new OperationCanceledException(cancellationToken);
				}
			}

			Log.Debug("{0}. Return.", nameof(Download));
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
