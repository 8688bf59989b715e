/*
 * Fetches metadata for a single path as a DropboxFileInfo, returning null data when the path is
 * missing or deleted. CheckResponse accepts both 200 and 404, so a missing file does not throw.
 * CreateResponse then maps 404, and deleted entries when IncludeDeleted is false, to null, and
 * otherwise passes the data through ResponseData.ProcessResponse. FileDownloadRequest relies on
 * this to detect absent files.
 */
using System;
using System.Reflection;
using NLog;
using RestSharp;
using DorneDex.Destination.Dropbox.Impl;

namespace DorneDex.Destination.Dropbox.Business
{
	public class FileInfoRequest : DropboxRequest<DropboxFileInfo>
	{
		#region Constructor

		public FileInfoRequest()
		{
		}

		public FileInfoRequest(string remotePath)
			: this()
		{
			RemotePath = remotePath;
		}

		#endregion


		#region Properties

        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

        public string RemotePath { get; set; }

		public string Locale { get; set; }

		public string Rev { get; set; }

		/// <summary>Set to true to return entires that represent deleted files or folders.</summary>
		public bool IncludeDeleted { get; set; }

		#endregion


		#region DropboxRequest<DropboxFileInfo> members

		/// <summary>
		/// IncludeDeleted is never sent; it is applied only in CreateResponse.
		/// </summary>
		protected override RestRequest CreateRequest(DropboxClient client)
		{
			Log.Debug("{0}. Creating request... Client: \"{1}\"; RemotePath: \"{2}\"", MethodInfo.GetCurrentMethod().Name, client, RemotePath);

			RestRequest request = new RestRequest("{version}/metadata/{root}/{path}");

			request.AddParameter(ServiceConnection.CreateApiVersionParameter());

			request.AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment));

			request.AddParameter("path", RemotePath, ParameterType.UrlSegment);

			// Sends list=false on every call; no property changes it.
			request.AddParameter("list", false);

			{
				string locale = Locale;

				if (!string.IsNullOrEmpty(locale))
					request.AddParameter("locale", locale);
			}

			{
				string rev = Rev;

				if (!string.IsNullOrEmpty(rev))
					request.AddParameter("rev", rev);
			}

			return request;
		}

		protected override IRestResponse<DropboxFileInfo> Request(DropboxClient client, RestRequest request)
		{
			Log.Debug("{0}. Executing request. Client: \"{1}\", Request: \"{2}\"; RemotePath: \"{3}\"", MethodInfo.GetCurrentMethod().Name, client, request, RemotePath);

			return client.Client.Execute<DropboxFileInfo>(request);
		}

		protected override DropboxResponse<DropboxFileInfo> CreateResponse(IRestResponse<DropboxFileInfo> response)
		{
			// && binds tighter than ||, so this reads NotFound || (IsDeleted && !IncludeDeleted);
			// on a 404 the short circuit avoids touching response.Data.
			if (response.StatusCode == System.Net.HttpStatusCode.NotFound || response.Data.IsDeleted && !IncludeDeleted)
				return new DropboxResponse<DropboxFileInfo>((DropboxFileInfo)null);

			return new DropboxResponse<DropboxFileInfo>(ResponseData.ProcessResponse(response));
		}

		protected override bool CheckResponse(IRestResponse<DropboxFileInfo> response, out Exception error)
		{
			if (response.StatusCode != System.Net.HttpStatusCode.OK && response.StatusCode != System.Net.HttpStatusCode.NotFound)
			{
				// Unlike the delete and account requests, the message uses RestSharp's
				// ErrorMessage, falling back to EmptyString, rather than the status description.
				string msg = string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_FileGetMetadataError4, RemotePath, response.StatusCode, response.StatusDescription, string.IsNullOrEmpty(response.ErrorMessage) ? Net.Tortevik.DorneDex.Client.Resources.Data.Strings.EmptyString : response.ErrorMessage);

				error = new InvalidOperationException(msg);
			}
			else
				error = null;

			return error == null;
		}


		#endregion
	}
}
