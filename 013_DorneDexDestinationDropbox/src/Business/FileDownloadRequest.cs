/*
 * Downloads a remote file by streaming its content into a FileDownloadHandler chunk by chunk. It
 * first runs a FileInfoRequest to confirm the file exists and learn its byte length, then executes
 * a GET on the content client with a response writer that reads, writes, reports progress and
 * optionally sleeps per chunk. Read and write failures go to FileTransferError subscribers, whose
 * chosen action aborts, rethrows or retries. Because Request(client) is overridden and does the
 * whole job, the four template members throw NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using NLog;
using RestSharp;
using Net.Tortevik.DorneDex.Destination.Core;
using DorneDex.Destination.Dropbox.Impl;

namespace DorneDex.Destination.Dropbox.Business
{
	public class FileDownloadRequest : DropboxRequest<string>
	{
		#region Constants

		/// <summary>
		/// 1048576 bytes, so each read asks for at most 1 MiB unless BufferLength is changed.
		/// </summary>
		public const int DefaultBufferLength = 1048576;

		#endregion


		#region Constructor

		public FileDownloadRequest()
		{
			BufferLength = DefaultBufferLength;
		}

		public FileDownloadRequest(string remotePath, FileDownloadHandler fileDownloadHandler)
			: this()
		{
			RemotePath = remotePath;
			FileDownloadHandler = fileDownloadHandler;
		}

		#endregion


		#region Properties

        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

        public string RemotePath { get; set; }

		public FileDownloadHandler FileDownloadHandler { get; set; }

		public string Rev { get; set; }

		/// <summary>
		/// Задержка в мс при закачке файлов.
		/// </summary>
		public int FileDownloadInterval { get; set; }

        #endregion


        #region Events

        public event EventHandler<FileTransferProgressEventArgs> FileTransferProgress;
		protected void RaiseFileTransferProgress(long position, long size)
		{
			FileTransferProgress?.Invoke(this, new FileTransferProgressEventArgs(position, size));
		}

		public event EventHandler<FileTransferErrorEventArgs> FileTransferError;
		/// <summary>
		/// With no subscriber the result is ErrorAction.Error, so an unhandled failure is rethrown;
		/// otherwise the action the handler set on the event args decides.
		/// </summary>
		protected ErrorAction RaiseFileTransferError(long position, long size, Exception error)
		{
			EventHandler<FileTransferErrorEventArgs> handler = FileTransferError;
			if (handler != null)
			{
				FileTransferErrorEventArgs ea = new FileTransferErrorEventArgs(position, size, error);
				handler(this, ea);
				return ea.Action;
			}
			return ErrorAction.Error;
		}

		#endregion


		#region Other properties

		public int BufferLength { get; set; }

		#endregion

		#region DropboxRequest<string> members

		public override DropboxResponse<string> Request(DropboxClient client)
		{
			Log.Debug("{0}. Executing request. Client: \"{1}\"; RemotePath: \"{2}\", LocalPath: \"{3}\"", MethodInfo.GetCurrentMethod().Name, client, RemotePath, FileDownloadHandler.LocalDestinationName);

			DropboxResponse<DropboxFileInfo> fileInfo = new FileInfoRequest(RemotePath).Request(client);

			// FileInfoRequest returns null data for a 404 or a deleted entry, which becomes an
			// exception here before any content is fetched.
			if (fileInfo.Data == null)
				throw new InvalidOperationException(string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_FileDownloadedIsNullError, RemotePath));

			long remoteFileLength = fileInfo.Data.Bytes;

			RestClient cl = client.ContentClient;

			RestRequest req = new RestRequest("{version}/files/{root}/{path}");

			req.AddParameter(ServiceConnection.CreateApiVersionParameter());

			req.AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment));

			req.AddParameter("path", RemotePath, ParameterType.UrlSegment);

			string rev = Rev;

			if (!string.IsNullOrEmpty(rev))
				req.AddParameter("rev", rev);

			Exception error = null;

			// Process file content here, stream could be large
			req.ResponseWriter = (stream) =>
			{
				using (BinaryReader sr = new BinaryReader(stream))
				{
					byte[] buffer = new byte[BufferLength];

					long receivedSize = 0;

					// Starts at 1 only so the loop body runs at least once.
					int size = 1;

					while (size > 0)
					{
						try
						{
							size = sr.Read(buffer, 0, buffer.Length);
						}
						catch (Exception e)
						{
							// A retry falls back to the loop test with size still holding the last
							// positive count, so the read is attempted again.
							var action = RaiseFileTransferError(receivedSize, remoteFileLength, e);
							if (action == ErrorAction.Abort)
							{
								// Abort leaves the writer quietly; the recorded error makes
								// Request return null data instead of the local name.
								error = e;
								return;
							}
							else if (action == ErrorAction.Error)
								throw;
							else
								continue; // Retry
						}

						// A zero read is end of stream; continuing reaches the loop test, which
						// then exits.
						if (size <= 0)
							continue;

						while (true)
						{
							try
							{
								// Read may fill less than the buffer, so only the first size bytes
								// are copied and written at offset receivedSize; a retry rewrites
								// the same bytes at the same offset.
								FileDownloadHandler.WriteChunk(receivedSize, buffer.Take(size).ToArray());
								break;
							}
							catch (Exception e)
							{
								var action = RaiseFileTransferError(receivedSize, remoteFileLength, e);
								if (action == ErrorAction.Abort)
								{
									error = e;
									return;
								}
								else if (action == ErrorAction.Error)
									throw;
								else
									continue; // Retry
							}
						}

						// The offset advances only after a successful write: reads of 1048576 then
						// 500000 bytes are written at 0 and 1048576, and progress reports 1548576
						// of the remote length.
						receivedSize += size;

						RaiseFileTransferProgress(receivedSize, remoteFileLength);

						if (FileDownloadInterval > 0)
							System.Threading.Thread.Sleep(FileDownloadInterval);
					}
				}
			};

			IRestResponse response = cl.Execute(req);

			if (response.StatusCode != System.Net.HttpStatusCode.OK)
				throw new InvalidOperationException(string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_FileDownloadError4, RemotePath, response.StatusCode, response.StatusDescription, string.IsNullOrEmpty(response.StatusDescription) ? Net.Tortevik.DorneDex.Client.Resources.Data.Strings.EmptyString : response.StatusDescription));

			return new DropboxResponse<string>(error == null ? FileDownloadHandler.LocalDestinationName : null);
		}

		protected override RestRequest CreateRequest(DropboxClient client)
		{
			throw new NotSupportedException();
		}

		protected override IRestResponse<string> Request(DropboxClient client, RestRequest request)
		{
			throw new NotSupportedException();
		}

		protected override DropboxResponse<string> CreateResponse(IRestResponse<string> response)
		{
			throw new NotSupportedException();
		}

		protected override bool CheckResponse(IRestResponse<string> response, out Exception error)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
