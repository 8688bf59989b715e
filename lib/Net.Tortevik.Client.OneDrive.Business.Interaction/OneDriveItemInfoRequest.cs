using Net.Tortevik.Client.OneDrive.Business.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>GET {id}: one file or folder; "me/skydrive" is the drive's root folder.</summary>
	public class OneDriveItemInfoRequest : OneDriveRequest<OneDriveFileItemInfo>
	{
		public const string RootFolderId = "me/skydrive";

		public OneDriveItemInfoRequest(string itemId)
		{
			ItemId = itemId;
		}

		public string ItemId { get; }

		protected override IRestRequest CreateRequest()
		{
			return new RestRequest(ItemId == RootFolderId ? RootFolderId : Escape(ItemId), Method.GET);
		}
	}
}
