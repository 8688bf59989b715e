using System.Net;
using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>DELETE v2.0/drive/items/{itemId}.</summary>
	public class DriveItemDeleteRequest : DriveRequest<DriveNoData>
	{
		public DriveItemDeleteRequest(string itemId)
		{
			ItemId = itemId;
		}

		public string ItemId { get; }

		/// <summary>
		/// A delete counts as done whether the service answers 204 without a body or 200.
		/// </summary>
		protected override HttpStatusCode[] ExpectedStatus => new[] { HttpStatusCode.NoContent, HttpStatusCode.OK };

		protected override IRestRequest CreateRequest()
		{
			var request = Resource(ServiceDefs.Drive.ItemResource, Method.DELETE);
			// The item id fills the template's item-id segment.
			request.AddUrlSegment(ServiceDefs.Drive.ItemIdParameterName, ItemId);
			return request;
		}
	}
}
