using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>GET v2.0/drive: the site's drive and its owner.</summary>
	public class DriveInfoRequest : DriveRequest<DriveInfo>
	{
		protected override IRestRequest CreateRequest()
		{
			// A fixed resource with no segment to fill, so the template is used as it is.
			return Resource(ServiceDefs.Drive.DriveInfo, Method.GET);
		}
	}
}
