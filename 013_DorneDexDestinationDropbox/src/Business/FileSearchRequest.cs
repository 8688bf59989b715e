/*
 * Searches under RemotePath for entries matching Query and returns the list the service sends
 * back. CreateRequest puts the version, root and path into the URL, sends query and
 * include_deleted on every call, and sends file_limit and locale only when set. Request executes
 * it and traces how many items came back. CheckResponse rejects any status other than 200, and
 * CreateResponse hands the deserialized list back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using NLog;
using RestSharp;
using DorneDex.Destination.Dropbox.Impl;

namespace DorneDex.Destination.Dropbox.Business
{
	public class FileSearchRequest : DropboxRequest<List<DropboxFileInfo>>
	{
        #region Constructors

        public FileSearchRequest()
		{
		}

		public FileSearchRequest(string remotePath, string query)
			: this()
		{
			RemotePath = remotePath;
			Query = query;
		}

        #endregion


        #region Properties

        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }


		public string RemotePath { get; set; }

		public string Query { get; set; }

		/// <summary>
		/// The first N file system entries that match query. Must be at most 1,000 and the default is 1,000.
		/// </summary>
		public uint? FileLimit { get; set; }

		public bool IncludeDeleted { get; set; }

		public string Locale { get; set; }

		#endregion



		#region DropboxRequest<List<DropboxFileInfo>> members

		protected override RestRequest CreateRequest(DropboxClient client)
		{
			// FileLimit is logged with the invariant culture, or as the literal null when unset.
			Log.Debug("{0}. Creating request... Client: \"{1}\"; RemotePath: \"{2}\", Query: \"{3}\", FileLimit: \"{4}\"", MethodInfo.GetCurrentMethod().Name, client, RemotePath, Query, FileLimit?.ToString(CultureInfo.InvariantCulture) ?? "null");

			// Create request. Example: https://api.dropbox.com/1/search/auto/file/path?query=dbx-*
			RestRequest request = new RestRequest("{version}/search/{root}/{path}");

			request.AddParameter(ServiceConnection.CreateApiVersionParameter());

			request.AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment));

			request.AddParameter("path", RemotePath, ParameterType.UrlSegment);

			request.AddParameter("query", Query);

			// Unlike FileInfoRequest, which filters deleted entries itself, this passes
			// IncludeDeleted to the service and, being a bool, always sends it.
			request.AddParameter("include_deleted", IncludeDeleted);

			{
				uint? fileLimit = FileLimit;

				// A null FileLimit omits the parameter, leaving the limit to the service.
				if (fileLimit != null)
					request.AddParameter("file_limit", fileLimit);
			}

			{
				string locale = Locale;

				if (!string.IsNullOrEmpty(locale))
					request.AddParameter("locale", locale);
			}

			return request;
		}

		protected override IRestResponse<List<DropboxFileInfo>> Request(DropboxClient client, RestRequest request)
		{
			Log.Debug("{0}. Executing request... Client: \"{1}\", Request: \"{2}\"; RemotePath: \"{3}\", Query: \"{4}\", FileLimit: \"{5}\"", MethodInfo.GetCurrentMethod().Name, client, request, RemotePath, Query, FileLimit);

			IRestResponse<List<DropboxFileInfo>> response = client.Client.Execute<List<DropboxFileInfo>>(request);

			// A null list is only traced here, not treated as an error.
			if (response.Data == null)
				Log.Trace("{0}. Received null data", MethodInfo.GetCurrentMethod().Name);
			else
				Log.Trace("{0}. Received \"{1}\" items", MethodInfo.GetCurrentMethod().Name, response.Data.Count);

			return response;
		}

		protected override DropboxResponse<List<DropboxFileInfo>> CreateResponse(IRestResponse<List<DropboxFileInfo>> response)
		{
			// Unlike the single-entry requests this skips ResponseData.ProcessResponse, so a null
			// or empty list reaches the caller as is.
			return new DropboxResponse<List<DropboxFileInfo>>(response.Data);
		}

		protected override bool CheckResponse(IRestResponse<List<DropboxFileInfo>> response, out Exception error)
		{
			if (response.StatusCode != System.Net.HttpStatusCode.OK)
			{
				// The message names both RemotePath and Query, and uses ErrorMessage with an
				// EmptyString fallback.
				string msg = string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_FileSearchError5, RemotePath, Query, response.StatusCode, response.StatusDescription, string.IsNullOrEmpty(response.ErrorMessage) ? Net.Tortevik.DorneDex.Client.Resources.Data.Strings.EmptyString : response.ErrorMessage);

				error = new InvalidOperationException(msg);
			}
			else
				error = null;

			return error == null;
		}

		#endregion
	}
}
