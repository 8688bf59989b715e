/*
 * Reads the metadata of the folder at RemotePath with a GET to metadata/{root}/{path}.
 * CreateRequest always adds list and include_deleted, and adds file_limit, hash, rev and locale
 * only when they are set. CheckResponse accepts 200, 304 and 404, makes 401 a DestinationException
 * and any other status an InvalidOperationException, while CreateResponse turns a missing or
 * deleted folder into a null result.
 */
namespace DorneDex.Destination.Dropbox.Business {
    using System;
    using System.Globalization;
    using System.Net;
    using Net.Tortevik.DorneDex.Client.Resources.Data;
    using Net.Tortevik.DorneDex.Defs.Messages;
    using Net.Tortevik.DorneDex.Destination.Core;
    using NLog;
    using RestSharp;

    public class FolderInfoRequest : DropboxRequest<DropboxFolderInfo> {

        #region Construction

        public FolderInfoRequest() {
        }

        public FolderInfoRequest(string remotePath)
            : this() {
            RemotePath = remotePath;
        }

        #endregion

        #region Properties

        public string RemotePath { get; set; }

        /// <summary>
        /// Sent as file_limit only when it has a value.
        /// </summary>
        public int? FileLimit { get; set; }

        public string Hash { get; set; }

        /// <summary>
        /// A null value is sent as list=true.
        /// </summary>
        public bool? List { get; set; }

        /// <summary>
        /// Always sent; it also decides whether CreateResponse keeps an entry marked deleted.
        /// </summary>
        public bool IncludeDeleted { get; set; }

        public string Rev { get; set; }

        public string Locale { get; set; }

        #endregion

        #region Methods

        protected override RestRequest CreateRequest(DropboxClient client) {
            // FileLimit is formatted with the invariant culture, or logged as "null" when unset.
            Log.Debug("{0}. Creating request. Client: \"{1}\"; RemotePath: \"{2}\", FileLimit: \"{3}\", Hash: \"{4}\", IncludeDeleted: \"{5}\"", "CreateRequest",
                client, RemotePath, FileLimit != null ? FileLimit.Value.ToString(CultureInfo.InvariantCulture) : "null", Hash, IncludeDeleted);
            // On a GET, GetOrPost parameters go into the query string, while root and path fill
            // the URL segments.
            var request = new RestRequest("{version}/metadata/{root}/{path}", Method.GET);
            request
                .AddParameter(ServiceConnection.CreateApiVersionParameter())
                .AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment))
                .AddParameter("path", RemotePath, ParameterType.UrlSegment)
                .AddParameter("list", List ?? true, ParameterType.GetOrPost)
                .AddParameter("include_deleted", IncludeDeleted, ParameterType.GetOrPost);

            if (FileLimit.HasValue) {
                request.AddParameter("file_limit", FileLimit.Value, ParameterType.GetOrPost);
            }
            string hash = Hash;
            // Empty strings count as unset, like null, for hash, rev and locale.
            if (!string.IsNullOrEmpty(hash)) {
                request.AddParameter("hash", hash, ParameterType.GetOrPost);
            }
            string rev = Rev;
            if (!string.IsNullOrEmpty(rev)) {
                request.AddParameter("rev", rev, ParameterType.GetOrPost);
            }
            string locale = Locale;
            if (!string.IsNullOrEmpty(locale)) {
                request.AddParameter("locale", locale, ParameterType.GetOrPost);
            }

            return request;
        }

        protected override IRestResponse<DropboxFolderInfo> Request(DropboxClient client, RestRequest request) {
            Log.Debug("{0}. Executing request... Client: \"{1}\", Request: \"{2}\"", "Request", client, request);
            return client.Client.Execute<DropboxFolderInfo>(request);
        }

        protected override DropboxResponse<DropboxFolderInfo> CreateResponse(IRestResponse<DropboxFolderInfo> response) {
            // A 404, an empty body (such as a 304), or an entry marked deleted when IncludeDeleted
            // is false, yields a null result rather than an error. Because of the short-circuit,
            // Data is read only when the status is not 404 and a body is present.
            if (response.StatusCode != HttpStatusCode.NotFound && response.Data != null && (!response.Data.IsDeleted || IncludeDeleted)) {
                return new DropboxResponse<DropboxFolderInfo>(ResponseData.ProcessResponse(response));
            }
            return new DropboxResponse<DropboxFolderInfo>(null);
        }

        protected override bool CheckResponse(IRestResponse<DropboxFolderInfo> response, out Exception error) {
            // 304 and 404 pass the check, so a missing folder, or a 304 without a body, reaches
            // CreateResponse and gives a null result instead of an error.
            switch (response.StatusCode) {
                case HttpStatusCode.OK:
                case HttpStatusCode.NotModified:
                case HttpStatusCode.NotFound:
                    error = null;
                    break;
                default: {
                        string message = string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_FolderGetMetadataError4, RemotePath, response.StatusCode, response.StatusDescription, string.IsNullOrEmpty(response.ErrorMessage) ? Net.Tortevik.DorneDex.Client.Resources.Data.Strings.EmptyString : response.ErrorMessage);
                        // Status 401 alone becomes a DestinationException, built with an empty
                        // ExceptionInfo and false; every other unexpected status is an
                        // InvalidOperationException.
                        error = response.StatusCode != HttpStatusCode.Unauthorized ? new InvalidOperationException(message) : (Exception)new DestinationException(ExceptionInfo.GetEmpty(), message, false);
                        break;
                    }
            }
            return error == null;
        }

        #endregion

        #region Infrastructure

        /// <summary>
        /// Looks up this class's logger on every access.
        /// </summary>
        static Logger Log {
            get {
                return LogManager.GetCurrentClassLogger();
            }
        }

        #endregion
    }
}
