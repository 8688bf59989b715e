using Net.Tortevik.Client.OneDrive.Business.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>GET me: the signed-in user.</summary>
	public class OneDriveUserInfoRequest : OneDriveRequest<OneDriveUserInfo>
	{
		protected override IRestRequest CreateRequest()
		{
			// A fixed resource relative to the client's base; it takes no parameters.
			return new RestRequest("me", Method.GET);
		}
	}
}
