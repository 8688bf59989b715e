using System;
using System.Net;
using Net.Tortevik.Client.Common.Model;
using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Service;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>
	/// A drive API call answering JSON: the resource is one of ServiceDefs.Drive's templates, its
	/// {version} filled with the API version; the reply is read into T.
	/// </summary>
	public abstract class DriveRequest<T> : IOneDrive4BusinessRequest<T> where T : IServiceData, new()
	{
		public Func<bool> CancellationPending { get; set; }

		protected abstract IRestRequest CreateRequest();

		protected virtual HttpStatusCode[] ExpectedStatus => new[] { HttpStatusCode.OK };

		public virtual OneDrive4BusinessResponse<T> Execute(OneDrive4BusinessClient client)
		{
			var response = RequestHandler.Request<T>(client.RestClient, CreateRequest(), client.Authenticator.GetToken, ExpectedStatus);
			return new OneDrive4BusinessResponse<T>(response);
		}

		internal static RestRequest Resource(string template, Method method)
		{
			var request = new RestRequest(template, method);
			request.AddUrlSegment(ServiceDefs.Drive.ApiVersionParameterName, ServiceDefs.Drive.ApiVersion);
			return request;
		}
	}
}
