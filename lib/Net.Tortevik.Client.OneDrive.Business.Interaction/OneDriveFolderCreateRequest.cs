using System.Net;
using Net.Tortevik.Client.OneDrive.Business.Model;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>POST {parentId} {"name": ...}: creates a folder in the parent folder.</summary>
	public class OneDriveFolderCreateRequest : OneDriveRequest<OneDriveFileItemInfo>
	{
		public OneDriveFolderCreateRequest(string parentId, string name)
		{
			ParentId = parentId;
			Name = name;
		}

		public string ParentId { get; }

		public string Name { get; }

		/// <summary>
		/// The service may answer 201 or 200; either one counts as success.
		/// </summary>
		protected override HttpStatusCode[] ExpectedStatus => new[] { HttpStatusCode.Created, HttpStatusCode.OK };

		protected override IRestRequest CreateRequest()
		{
			// The root folder's id goes into the path as it is; every other parent id is escaped.
			return new RestRequest(ParentId == OneDriveItemInfoRequest.RootFolderId ? ParentId : Escape(ParentId), Method.POST)
				.AddParameter("application/json", new JObject { ["name"] = Name }.ToString(), ParameterType.RequestBody);
		}
	}
}
