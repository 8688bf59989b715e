/*
 * Creates a folder at RemotePath with a POST to fileops/create_folder. CreateRequest builds it
 * with the API version, root, path and an optional locale, Request executes it on the client's
 * Client, CheckResponse turns any status other than 200 into an InvalidOperationException, and
 * CreateResponse wraps the returned entry.
 */
namespace DorneDex.Destination.Dropbox.Business {
    using System;
    using System.Net;
    using Net.Tortevik.DorneDex.Client.Resources.Data;
    using NLog;
    using RestSharp;

    public class FolderCreateRequest : DropboxRequest<DropboxFileInfo> {

        #region Construction

        public FolderCreateRequest() {
        }

        public FolderCreateRequest(string remotePath)
            : this() {
            RemotePath = remotePath;
        }

        #endregion

        #region Properties

        public string RemotePath { get; set; }

        public string Locale { get; set; }

        #endregion

        #region Methods

        protected override RestRequest CreateRequest(DropboxClient client) {
            Log.Debug("{0}. Creating request. Client: \"{1}\"; RemotePath: \"{2}\"", "CreateRequest", client, RemotePath);
            // On a POST, RestSharp sends GetOrPost parameters as form fields in the body.
            var request = new RestRequest("{version}/fileops/create_folder", Method.POST);
            request
                .AddParameter(ServiceConnection.CreateApiVersionParameter())
                .AddParameter(client.CreateRootFolderParameter(ParameterType.GetOrPost))
                .AddParameter("path", RemotePath, ParameterType.GetOrPost);

            string locale = Locale;
            if (!string.IsNullOrEmpty(locale)) {
                request.AddParameter("locale", locale, ParameterType.GetOrPost);
            }

            return request;
        }

        protected override IRestResponse<DropboxFileInfo> Request(DropboxClient client, RestRequest request) {
            Log.Debug("{0}. Executing request. Client: \"{1}\"; Request: \"{2}\"", "Request", client, request);
            // Uses client.Client, whereas uploads go through ContentClient.
            return client.Client.Execute<DropboxFileInfo>(request);
        }

        protected override DropboxResponse<DropboxFileInfo> CreateResponse(IRestResponse<DropboxFileInfo> response) {
            // ProcessResponse copies the status code onto the body, and a missing body gives a
            // null result.
            return new DropboxResponse<DropboxFileInfo>(ResponseData.ProcessResponse(response));
        }

        protected override bool CheckResponse(IRestResponse<DropboxFileInfo> response, out Exception error) {
            if (response.StatusCode != HttpStatusCode.OK) {
                // An empty ErrorMessage is replaced by Strings.EmptyString for the fourth slot of
                // the message.
                string message = string.Format(Strings.Dst_FolderCreateError4, RemotePath, response.StatusCode, response.StatusDescription, string.IsNullOrEmpty(response.ErrorMessage) ? Net.Tortevik.DorneDex.Client.Resources.Data.Strings.EmptyString : response.ErrorMessage);
                error = new InvalidOperationException(message);
            } else {
                error = null;
            }
            // True exactly when no error was built, that is, on status 200.
            return error == null;
        }

        #endregion

        #region Infrastructure

        static Logger Log {
            get {
                return LogManager.GetCurrentClassLogger();
            }
        }

        #endregion
    }
}
