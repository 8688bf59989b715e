using System;
using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;
using Handler = Net.Tortevik.Client.OneDrive.Business.Service.RequestHandler;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>GET v2.0/drive/items/{itemId}/content: hands the bytes to the download handler chunk by chunk.</summary>
	public class DriveFileDownloadRequest : IOneDrive4BusinessRequest<DriveNoData>
	{
		public DriveFileDownloadRequest(string fileId, FileDownloadHandler downloadHandler)
		{
			FileId = fileId;
			DownloadHandler = downloadHandler;
		}

		public string FileId { get; }

		public FileDownloadHandler DownloadHandler { get; }

		public Func<bool> CancellationPending { get; set; }

		public OneDrive4BusinessResponse<DriveNoData> Execute(OneDrive4BusinessClient client)
		{
			// The template is filled by URL segment; the item id replaces its item-id placeholder
			// as given.
			var request = DriveRequest<DriveNoData>.Resource(ServiceDefs.Drive.FileDownloadResource, Method.GET);
			request.AddUrlSegment(ServiceDefs.Drive.ItemIdParameterName, FileId);
			// The OneDrive request handler serves this client too; the bytes go only to the
			// download handler.
			Handler.Download(client.RestClient, request, client.Authenticator.GetToken, DownloadHandler.WriteChunk, CancellationPending);
			return new OneDrive4BusinessResponse<DriveNoData>(new DriveNoData());
		}
	}
}
