/*
 * Uploads a local file to RemotePath in two phases: PUT chunked_upload requests carrying up to
 * ChunkSize bytes each, then a POST to commit_chunked_upload with the upload id. Each chunk reply
 * supplies the id and offset the next chunk is sent with, so the server, not the local count,
 * decides where reading resumes. FileTransferProgress fires before the first chunk and after each
 * accepted one. Failures to read, upload or commit go to FileTransferError, whose Action picks a
 * retry of that step, a null result, or a rethrow.
 */
namespace DorneDex.Destination.Dropbox.Business {
    using System;
    using System.IO;
    using Net.Tortevik.DorneDex.Client.Resources.Data;
    using NLog;
    using RestSharp;

    public class FileUploadRequest : DropboxRequest<DropboxFileInfo> {

        /// <summary>
        /// Milliseconds, the unit of RestRequest.Timeout: 1200000 ms is 20 minutes per chunk
        /// request.
        /// </summary>
        public const int DefaultWriteChunkTimeout = 1200000;
        /// <summary>
        /// 4194304 bytes is 4 × 1024 × 1024, so 4 MiB per read and per chunk request.
        /// </summary>
        public const int DefaultChunkSize = 4194304;

        #region Construction

        public FileUploadRequest() {
            WriteChunkTimeout = DefaultWriteChunkTimeout;
            ChunkSize = DefaultChunkSize;
        }

        public FileUploadRequest(string localPath, string remotePath)
            : this() {
            LocalPath = localPath;
            RemotePath = remotePath;
        }

        #endregion

        #region Properties

        public string LocalPath { get; set; }

        public string RemotePath { get; set; }

        public int WriteChunkTimeout { get; set; }

        /// <summary>
        /// Sets the length of the read buffer, so it caps the bytes in each chunk request.
        /// </summary>
        public int ChunkSize { get; set; }

        /// <summary>
        /// Sent only with the commit request, and only when not empty.
        /// </summary>
        public string Locale { get; set; }

        #endregion

        #region Events

        public event EventHandler<FileTransferProgressEventArgs> FileTransferProgress;

        protected void RaiseFileTransferProgress(long position, long size) {
            if (FileTransferProgress != null) {
                FileTransferProgress(this, new FileTransferProgressEventArgs(position, size));
            }
        }

        public event EventHandler<FileTransferErrorEventArgs> FileTransferError;

        /// <summary>
        /// All handlers share one args object, so the Action left by the last one to set it is
        /// returned. With no handler the answer is Error, and the callers rethrow.
        /// </summary>
        protected ErrorAction RaiseFileTransferError(long position, long size, Exception error) {
            var handler = FileTransferError;
            if (handler != null) {
                var args = new FileTransferErrorEventArgs(position, size, error);
                handler(this, args);
                return args.Action;
            }
            return ErrorAction.Error;
        }

        #endregion

        #region Methods

        public override DropboxResponse<DropboxFileInfo> Request(DropboxClient client) {
            var fileInfo = new FileInfo(LocalPath);
            Log.Debug("{0}. Executing request. Client: \"{1}\"; LocalPath: \"{2}\"; FileLength: \"{3}\"; RemotePath: \"{4}\"; ChunkSize: \"{5}\"",
                "Request", client, fileInfo.FullName, fileInfo.Length, RemotePath, ChunkSize);
            var restClient = client.ContentClient;

            // Empty until the server accepts a chunk; while it is empty, the next chunk is sent
            // without upload_id or offset.
            string uploadId = string.Empty;
            // The FileShare flags let other processes read, write or delete the file while it is
            // open here.
            using (Stream stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)) {
                long offset = 0;
                byte[] buffer = new byte[ChunkSize];

                RaiseFileTransferProgress(offset, fileInfo.Length);
                // The second condition forces at least one chunk request. For a 0-byte file,
                // offset 0 < 0 is false but the id is empty, so one empty chunk is sent; its reply
                // sets the id and the loop ends.
                while (offset < fileInfo.Length || string.IsNullOrEmpty(uploadId)) {
                    Log.Trace("{0}. Reading file chunk... Offset: \"{1}\"; FileLength: \"{2}\"", "Request", offset, fileInfo.Length);
                    int chunkSize;
                    try {
                        chunkSize = stream.Read(buffer, 0, buffer.Length);
                        Log.Trace("{0}. File chunk has loaded. ReadCount: \"{1}\"", "Request", chunkSize);
                    } catch (Exception ex) {
                        Log.Trace(ex, "{0}. Failed to read local file", "Request");
                        var errorAction = RaiseFileTransferError(offset, fileInfo.Length, ex);
                        Log.Trace("{0}. ErrorAction: \"{1}\"", "Request", errorAction);
                        if (errorAction == ErrorAction.Abort) {
                            return new DropboxResponse<DropboxFileInfo>(null);
                        }
                        if (errorAction != ErrorAction.Retry) {
                            throw;
                        }
                        Log.Trace("{0}. Seek to \"{1}\"", "Request", offset);
                        // On Retry the stream goes back to offset, the last position the server
                        // confirmed, so the whole chunk is read again from there.
                        stream.Seek(offset, SeekOrigin.Begin);
                        continue;
                    }
                    // A zero-byte read is sent only while no id exists; once one does, an empty
                    // read leaves through the else branch.
                    if( chunkSize > 0 || string.IsNullOrEmpty(uploadId) ) {
                        // A full buffer is sent as it is; a short read is copied to an exactly
                        // sized array. With 4 MiB chunks, a 10 MiB file is read as 4194304,
                        // 4194304 and 2097152 bytes, and only the last is copied.
                        var data = chunkSize < buffer.Length ? CreateArray(buffer, 0, chunkSize) : buffer;
                        // Repeats the same chunk until the server accepts it: a successful reply
                        // breaks out, Abort returns, Error rethrows, and Retry loops again.
                        while (true) {
                            Log.Trace("{0}. Uploading a file chunk... UploadId: \"{1}\"", "Request", uploadId);
                            RestRequest request;
                            // The first chunk goes without query parameters; each later one names
                            // the upload id and the offset from the last reply.
                            if (string.IsNullOrEmpty(uploadId)) {
                                request = new RestRequest("{version}/chunked_upload", Method.PUT) { Timeout = WriteChunkTimeout };
                            } else {
                                request = new RestRequest("{version}/chunked_upload", Method.PUT) { Timeout = WriteChunkTimeout };
                                request.AddParameter("upload_id", uploadId, ParameterType.QueryString)
                                    .AddParameter("offset", offset, ParameterType.QueryString);
                            }
                            request
                                .AddParameter(ServiceConnection.CreateApiVersionParameter())
                                .AddParameter("application/octet-stream", data, ParameterType.RequestBody);
                            Log.Trace("{0}. Running REST request...", "Request");
                            try {
                                var response = restClient.Put<ChunkUploadInfo>(request);
                                Log.Trace("{0}. REST request has executed. StatusCode: \"{1}\"; StatusDescription: \"{2}\"; Content: \"{3}\"; ErrorMessage: \"{4}\"",
                                    "Request", response.StatusCode, response.StatusDescription, response.Content, response.ErrorMessage);
                                if (response.StatusCode != System.Net.HttpStatusCode.OK) {
                                    Log.Warn("{0}. Unexpected StatusCode (2). StatusCode: \"{1}\"; ExpectedStatusCode: \"{2}\"", "Request", response.StatusCode, System.Net.HttpStatusCode.OK);
                                    var e = new InvalidOperationException(String.Format(Strings.Dst_FileUploadError4, fileInfo.FullName, response.StatusCode, response.StatusDescription, response.ErrorMessage));
                                    Log.Warn(e, "{0}. Unexpected StatusCode (2)", "Request");
                                    throw e;
                                }
                                if (response.Data == null) {
                                    throw new InvalidOperationException(String.Format(Strings.Dst_FileUploadEmptyDataError1, fileInfo.FullName));
                                }
                                // The server's offset wins. If it differs from the local count,
                                // the stream seeks there so the next read matches it; with offset
                                // 0 and a 4194304-byte chunk, a reply offset of 0 makes the same
                                // bytes be read and sent again.
                                if (offset + chunkSize != response.Data.Offset) {
                                    stream.Seek(response.Data.Offset, SeekOrigin.Begin);
                                }
                                offset = response.Data.Offset;
                                uploadId = response.Data.UploadId;
                                break;
                            } catch (Exception ex) {
                                Log.Trace(ex, "{0}. REST exception", "Request");
                                ErrorAction errorAction = RaiseFileTransferError(offset, fileInfo.Length, ex);
                                Log.Trace("{0}. RestErrorAction: \"{1}\"", "Request", errorAction);
                                switch (errorAction) {
                                    case ErrorAction.Abort:
                                        return new DropboxResponse<DropboxFileInfo>(null);
                                    case ErrorAction.Error:
                                        throw;
                                }
                            }
                        }
                        // Reports the offset the server confirmed, not the count of bytes read.
                        RaiseFileTransferProgress(offset, fileInfo.Length);
                    } else {
                        // A zero-byte read once an id exists ends the upload even if offset is
                        // still below Length, as when the file shrank while being read.
                        break;
                    }
                }
            }

            // An empty id means no chunk was ever accepted, and the method ends with the
            // exception at the bottom.
            if (!string.IsNullOrEmpty(uploadId)) {
                // Counts failed commit attempts; the fifth failure rethrows without asking the
                // handler.
                int commitCheckN = 0;
                while (true) {
                    Log.Trace("{0}. Commiting upload. UploadId: \"{1}\"", "Request", uploadId);
                    var request = new RestRequest("{version}/commit_chunked_upload/{root}/{path}", Method.POST);
                    request
                        .AddParameter(ServiceConnection.CreateApiVersionParameter())
                        .AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment))
                        .AddParameter("path", RemotePath, ParameterType.UrlSegment)
                        .AddParameter("upload_id", uploadId, ParameterType.GetOrPost);

                    string locale = Locale;
                    if (!string.IsNullOrEmpty(locale)) {
                        request.AddParameter("locale", locale, ParameterType.GetOrPost);
                    }

                    // Forces the JSON content type so RestSharp deserializes the body as JSON
                    // whatever type the server declared.
                    request.OnBeforeDeserialization = (resp => {
                        resp.ContentType = "application/json";
                    });

                    try {
                        var response = restClient.Execute<DropboxFileInfo>(request);
                        // ProcessResponse runs before the status check and stamps the status code
                        // onto the body; on a non-OK status the throw drops that data.
                        var data = ResponseData.ProcessResponse<DropboxFileInfo>(response);
                        if (response.StatusCode != System.Net.HttpStatusCode.OK) {
                            var e = new InvalidOperationException(String.Format(Strings.Dst_FileUploadError4, fileInfo.FullName, response.StatusCode, response.StatusDescription, response.ErrorMessage));
                            Log.Warn("{0}. Unexpected StatusCode (2). StatusCode: \"{1}\"; StatusDescription: \"{2}\"; ErrorMessage: \"{3}\"; Content: \"{4}\"", "Request",
                                response.StatusCode, response.StatusDescription, response.ErrorMessage, response.Content);
                            Log.Warn(e, "{0}. Unexpected StatusCode (2)", "Request");
                            throw e;
                        }
                        return new DropboxResponse<DropboxFileInfo>(data);
                    } catch (Exception ex) {
                        Log.Error(ex, "{0}. Failed to commit uploading", "Request");
                        commitCheckN++;
                        if (commitCheckN >= 5) {
                            throw;
                        }
                        // Position equals the file length here, since every chunk has been
                        // accepted.
                        var errorAction = RaiseFileTransferError(fileInfo.Length, fileInfo.Length, ex);
                        // On Retry the while loop builds and sends a fresh commit request.
                        switch (errorAction) {
                            case ErrorAction.Abort:
                                return new DropboxResponse<DropboxFileInfo>(null);
                            case ErrorAction.Error:
                                throw;
                        }
                    }
                }
            }
            throw new InvalidOperationException(String.Format(Strings.Dst_FileUploadEmptyIdError1, fileInfo.FullName));
        }

        /// <summary>
        /// Request(DropboxClient) above sends its own requests, so each of these pipeline steps
        /// throws NotSupportedException if called.
        /// </summary>
        protected override RestRequest CreateRequest(DropboxClient client) {
            throw new NotSupportedException();
        }

        protected override IRestResponse<DropboxFileInfo> Request(DropboxClient client, RestRequest request) {
            throw new NotSupportedException();
        }

        protected override DropboxResponse<DropboxFileInfo> CreateResponse(IRestResponse<DropboxFileInfo> response) {
            throw new NotSupportedException();
        }

        protected override bool CheckResponse(IRestResponse<DropboxFileInfo> response, out Exception error) {
            throw new NotSupportedException();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Copies length items starting at index into a new array; Request uses it to send exactly
        /// the bytes a short read returned.
        /// </summary>
        static T[] CreateArray<T>(T[] source, int index, int length) {
            var array = new T[length];
            Array.Copy(source, index, array, 0, length);
            return array;
        }

        #endregion

        #region Infrastructure

        /// <summary>
        /// Asks LogManager for the logger named after this class on every access.
        /// </summary>
        static Logger Log {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        #endregion
    }
}
