using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>GET v2.0/drive/items/{itemId}, or the drive's root folder when no id is given.</summary>
	public class DriveItemInfoRequest : DriveRequest<DriveFileItemInfo>
	{
		public DriveItemInfoRequest(string itemId = null)
		{
			ItemId = itemId;
		}

		public string ItemId { get; }

		protected override IRestRequest CreateRequest()
		{
			// Null and empty both select the root folder, so an empty id never reaches the item
			// template.
			if (string.IsNullOrEmpty(ItemId))
			{
				return Resource(ServiceDefs.Drive.RootFolderGetResource, Method.GET);
			}
			var request = Resource(ServiceDefs.Drive.FileGetResource, Method.GET);
			// Any other id fills the item-id segment of the item template.
			request.AddUrlSegment(ServiceDefs.Drive.ItemIdParameterName, ItemId);
			return request;
		}
	}
}
