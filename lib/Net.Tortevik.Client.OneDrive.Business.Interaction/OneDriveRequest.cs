using System;
using System.Net;
using Net.Tortevik.Client.Common.Model;
using Net.Tortevik.Client.OneDrive.Business.Service;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>
	/// A Live Connect call that answers JSON: the resource is relative to the API address; the
	/// reply is read into T.
	/// </summary>
	public abstract class OneDriveRequest<T> : IOneDriveRequest<T> where T : IServiceData, new()
	{
		public Func<bool> CancellationPending { get; set; }

		protected abstract IRestRequest CreateRequest();

		protected virtual HttpStatusCode[] ExpectedStatus => new[] { HttpStatusCode.OK };

		public virtual OneDriveResponse<T> Execute(OneDriveClient client)
		{
			var response = RequestHandler.Request<T>(client.RestClient, CreateRequest(), client.Authenticator.GetToken, ExpectedStatus);
			return new OneDriveResponse<T>(response);
		}

		protected static string Escape(string segment)
		{
			return Uri.EscapeDataString(segment);
		}
	}
}
