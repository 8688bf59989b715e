using System.Net;
using Net.Tortevik.Client.OneDrive.Business.Model;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>DELETE {id}: deletes a file or folder.</summary>
	public class OneDriveItemDeleteRequest : OneDriveRequest<OneDriveNoData>
	{
		public OneDriveItemDeleteRequest(string itemId)
		{
			ItemId = itemId;
		}

		public string ItemId { get; }

		/// <summary>
		/// A delete answered with 204 No Content or with 200 counts as done either way.
		/// </summary>
		protected override HttpStatusCode[] ExpectedStatus => new[] { HttpStatusCode.NoContent, HttpStatusCode.OK };

		protected override IRestRequest CreateRequest()
		{
			return new RestRequest(Escape(ItemId), Method.DELETE);
		}
	}
}
