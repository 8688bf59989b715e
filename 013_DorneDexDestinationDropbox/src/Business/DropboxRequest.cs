/*
 * Defines the fixed sequence a Dropbox request follows: a subclass builds a RestRequest, executes
 * it, validates the raw response and then wraps its data. Request(client) runs these four steps in
 * that order, and subclasses such as FileDownloadRequest may override it to bypass them.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using NLog;
using RestSharp;
using RestSharp.Deserializers;
using DorneDex.Destination.Dropbox.Impl;
using FenbeVex.NetFx.Serialization;

namespace DorneDex.Destination.Dropbox.Business
{
	public abstract class DropboxRequest<T>
	{
        private static Logger Log { get { return LogManager.GetCurrentClassLogger(); } }


		protected abstract RestRequest CreateRequest(DropboxClient client);

		protected abstract IRestResponse<T> Request(DropboxClient client, RestRequest request);

		protected abstract DropboxResponse<T> CreateResponse(IRestResponse<T> response);

		protected abstract bool CheckResponse(IRestResponse<T> response, out Exception error);


		public virtual DropboxResponse<T> Request(DropboxClient client)
		{
			RestRequest request = CreateRequest(client);

			// Use JSON format response
			request.RequestFormat = DataFormat.Json;

			// Dropbox set response in type "text/javascript", so I must replace
			request.OnBeforeDeserialization += (response1) => { response1.ContentType = "application/json"; };

			IRestResponse<T> response = this.Request(client, request);

			Exception error;

			// A failed check logs status, message and body, then throws the exception
			// CheckResponse produced, so CreateResponse only ever sees responses that passed.
			if (!CheckResponse(response, out error))
			{
				Log.Error("{0}. Error on check response. StatusCode: \"{1}\"; StatusDescription: \"{2}\"; ErrorMessage: \"{3}\"; Content: \"{4}\"", MethodInfo.GetCurrentMethod().Name, response.StatusCode, response.StatusDescription, response.ErrorMessage, response.Content);
				Log.Error(error, MethodInfo.GetCurrentMethod().Name);
				throw error;
			}

			return CreateResponse(response);
		}

	}
}
