using Net.Tortevik.Client.OneDrive.Business.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>GET {folderId}/files: the folder's files and folders.</summary>
	public class OneDriveFolderItemsRequest : OneDriveRequest<OneDriveFileItemList>
	{
		public OneDriveFolderItemsRequest(string folderId)
		{
			FolderId = folderId;
		}

		public string FolderId { get; }

		protected override IRestRequest CreateRequest()
		{
			// The folder id is escaped as one segment before "/files" is appended.
			return new RestRequest(Escape(FolderId) + "/files", Method.GET);
		}
	}
}
