using Net.Tortevik.Client.OneDrive.Business.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>GET me/skydrive/search?q=...: items of the whole drive whose names match the query.</summary>
	public class OneDriveSearchRequest : OneDriveRequest<OneDriveFileItemList>
	{
		public OneDriveSearchRequest(string query)
		{
			Query = query;
		}

		public string Query { get; }

		protected override IRestRequest CreateRequest()
		{
			return new RestRequest("me/skydrive/search", Method.GET).AddParameter("q", Query, ParameterType.QueryString);
		}
	}
}
