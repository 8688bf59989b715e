using System.Net.Http;
using Net.Tortevik.Client.Box.Core.Provider.Model;

namespace Net.Tortevik.Client.Box.Core.Provider
{
	/// <summary>Asks Box who the token belongs to (GET /2.0/users/me).</summary>
	public class BoxUserInfoRequest
	{
		public BoxResponse<BoxUserInfo> Execute(BoxClient client)
		{
			// Only id, name and login are requested. The status is always set to OK; only the data
			// comes from the reply.
			var data = client.Send(HttpMethod.Get, client.ApiUrl + "/2.0/users/me?fields=id,name,login", null).ToObject<BoxUserInfo>();
			return new BoxResponse<BoxUserInfo>(System.Net.HttpStatusCode.OK, data);
		}
	}
}
