/*
 * Deletes the entry at RemotePath through a POST to the fileops delete route and returns the
 * metadata the service sends back as FileDeletedInfo. DropboxRequest.Request calls the overrides
 * in order: build, execute on the client's RestClient, check for status 200, then wrap the data
 * via ResponseData.ProcessResponse.
 */
using System;
using System.Reflection;
using NLog;
using RestSharp;
using DorneDex.Destination.Dropbox.Impl;

namespace DorneDex.Destination.Dropbox.Business
{
	public class FileDeleteRequest : DropboxRequest<FileDeletedInfo>
	{
        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

		#region Constructor

		/// <summary>
		/// The parameterless form leaves RemotePath null; set it before calling Request, since
		/// CreateRequest sends it as the path parameter.
		/// </summary>
		public FileDeleteRequest()
		{
		}

		public FileDeleteRequest(string remotePath)
		{
			RemotePath = remotePath;
		}

		#endregion


		#region Properties

		public string RemotePath { get; set; }

		public string Locale { get; set; }

		#endregion


		#region DropboxRequest<FileDeletedInfo> members

		protected override RestRequest CreateRequest(DropboxClient client)
		{
			Log.Debug("{0}. Creating request. Client: \"{1}\"; RemotePath: \"{2}\"", MethodInfo.GetCurrentMethod().Name, client, RemotePath);

			RestRequest request = new RestRequest("{version}/fileops/delete", Method.POST);

			request.AddParameter(ServiceConnection.CreateApiVersionParameter());

			// Unlike the metadata and download requests, the root folder goes as a GetOrPost
			// parameter rather than a URL segment, since this route has no {root} placeholder.
			request.AddParameter(client.CreateRootFolderParameter(ParameterType.GetOrPost));

			request.AddParameter("path", RemotePath);

			string locale = Locale;

			if (!string.IsNullOrEmpty(locale))
				request.AddParameter("locale", locale);

			return request;
		}

		protected override IRestResponse<FileDeletedInfo> Request(DropboxClient client, RestRequest request)
		{
			Log.Debug("{0}. Executing request. Client: \"{1}\", Request: \"{2}\"", MethodInfo.GetCurrentMethod().Name, client, request);

			return client.Client.Execute<FileDeletedInfo>(request);
		}

		protected override DropboxResponse<FileDeletedInfo> CreateResponse(IRestResponse<FileDeletedInfo> response)
		{
			return new DropboxResponse<FileDeletedInfo>(ResponseData.ProcessResponse(response));
		}

		protected override bool CheckResponse(IRestResponse<FileDeletedInfo> response, out Exception error)
		{
			if (response.StatusCode != System.Net.HttpStatusCode.OK)
			{
				// The message names RemotePath along with the status code and description, using
				// EmptyString when the description is empty.
				string msg = string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_FileDeleteError4, RemotePath, response.StatusCode, response.StatusDescription, string.IsNullOrEmpty(response.StatusDescription) ? Net.Tortevik.DorneDex.Client.Resources.Data.Strings.EmptyString : response.StatusDescription);

				error = new InvalidOperationException(msg);
			}
			else
				error = null;

			return error == null;
		}


		#endregion
	}
}
