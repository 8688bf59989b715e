using System.Net;
using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>POST v2.0/drive/items/{folderId}/children (or root/children): creates a folder.</summary>
	public class DriveFolderCreateRequest : DriveRequest<DriveFileItemInfo>
	{
		public DriveFolderCreateRequest(string parentId, string name)
		{
			ParentId = parentId;
			Name = name;
		}

		public string ParentId { get; }

		public string Name { get; }

		/// <summary>
		/// 201 and 200 both count as success.
		/// </summary>
		protected override HttpStatusCode[] ExpectedStatus => new[] { HttpStatusCode.Created, HttpStatusCode.OK };

		protected override IRestRequest CreateRequest()
		{
			RestRequest request;
			// A null or empty parent id means the drive's root folder.
			if (string.IsNullOrEmpty(ParentId))
			{
				request = Resource(ServiceDefs.Drive.CreateFolderRootResurce, Method.POST);
			}
			else
			{
				request = Resource(ServiceDefs.Drive.CreateFolderResurce, Method.POST);
				request.AddUrlSegment(ServiceDefs.Drive.FolderIdParameterName, ParentId);
			}
			// The empty "folder" facet makes the new item a folder rather than a file.
			request.AddParameter("application/json", new JObject { ["name"] = Name, ["folder"] = new JObject() }.ToString(), ParameterType.RequestBody);
			return request;
		}
	}
}
