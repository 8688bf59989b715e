/*
 * Fetches the current user's account details as an AccountInfo. The base DropboxRequest drives the
 * calls in order: CreateRequest builds a GET to the account info route, Request executes it on the
 * client's RestClient, and CheckResponse rejects any status other than 200. Only after that check
 * does CreateResponse wrap the data passed through ResponseData.ProcessResponse.
 */
using System;
using System.Net;
using System.Reflection;
using NLog;
using RestSharp;
using DorneDex.Destination.Dropbox.Impl;

namespace DorneDex.Destination.Dropbox.Business
{
	public class AccountInfoRequest : DropboxRequest<AccountInfo>
	{
        /// <summary>
        /// Resolved through NLog's LogManager on every access rather than kept in a field.
        /// </summary>
        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

        #region DropboxRequest<AccountInfo> members

        public string Locale { get; set; }

		protected override RestRequest CreateRequest(DropboxClient client)
		{
			Log.Debug("{0}. Creating request. Client: \"{1}\"", MethodInfo.GetCurrentMethod().Name, client);

			// Create request. Example: https://api.dropbox.com/1/account/info
			RestRequest request = new RestRequest("{version}/account/info", Method.GET);

			request.AddParameter(ServiceConnection.CreateApiVersionParameter());

		    string locale = Locale;

            // A null or empty Locale adds no locale parameter, so the request carries no locale at
            // all.
            if (!string.IsNullOrEmpty(locale))
                request.AddParameter("locale", locale);

            return request;
		}

		protected override IRestResponse<AccountInfo> Request(DropboxClient client, RestRequest request)
		{
			Log.Debug("{0}. Executing request... Client: \"{1}\", Request: \"{2}\"", MethodInfo.GetCurrentMethod().Name, client, request);

			return client.Client.Execute<AccountInfo>(request);
		}

        protected override DropboxResponse<AccountInfo> CreateResponse(IRestResponse<AccountInfo> response)
        {
            return new DropboxResponse<AccountInfo>(ResponseData.ProcessResponse(response));
        }

        protected override bool CheckResponse(IRestResponse<AccountInfo> response, out Exception error)
		{
			if (response.StatusCode != HttpStatusCode.OK)
			{
				// The message includes the status code and description, with the EmptyString
				// resource standing in when the description is empty.
				string msg = string.Format(Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_AccountInfoGetError3, response.StatusCode, response.StatusDescription, string.IsNullOrEmpty(response.StatusDescription) ? Net.Tortevik.DorneDex.Client.Resources.Data.Strings.EmptyString : response.StatusDescription);

				error = new InvalidOperationException(msg);
			}
			else
				error = null;

			return error == null;
		}

		#endregion
	}
}
