using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>GET v2.0/drive/items/{folderId}/children: one page of a folder's children.</summary>
	public class DriveFolderItemsRequest : DriveRequest<DriveItemList>
	{
		public DriveFolderItemsRequest(string folderId)
		{
			FolderId = folderId;
		}

		public string FolderId { get; }

		protected override IRestRequest CreateRequest()
		{
			// The folder id goes into the template as given. One request only, so only the first
			// page of children is read.
			var request = Resource(ServiceDefs.Drive.FilesListResource, Method.GET);
			request.AddUrlSegment(ServiceDefs.Drive.FolderIdParameterName, FolderId);
			return request;
		}
	}
}
