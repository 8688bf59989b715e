using System;
using Net.Tortevik.Client.OneDrive.Business.Model;
using Net.Tortevik.Client.OneDrive.Business.Service;
using Net.Tortevik.DorneDex.Destination.Core;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>GET {fileId}/content: hands the file's bytes to the download handler chunk by chunk.</summary>
	public class OneDriveFileDownloadRequest : IOneDriveRequest<OneDriveNoData>
	{
		public OneDriveFileDownloadRequest(string fileId, FileDownloadHandler downloadHandler)
		{
			FileId = fileId;
			DownloadHandler = downloadHandler;
		}

		public string FileId { get; }

		public FileDownloadHandler DownloadHandler { get; }

		public Func<bool> CancellationPending { get; set; }

		public OneDriveResponse<OneDriveNoData> Execute(OneDriveClient client)
		{
			// The id is escaped as one path segment, so a slash in it stays inside that segment.
			var request = new RestRequest(Uri.EscapeDataString(FileId) + "/content", Method.GET)
				.AddParameter("download", "true", ParameterType.QueryString);
			// The bytes go straight to the handler and are not kept here; the result carries no
			// data.
			RequestHandler.Download(client.RestClient, request, client.Authenticator.GetToken, DownloadHandler.WriteChunk, CancellationPending);
			return new OneDriveResponse<OneDriveNoData>(new OneDriveNoData());
		}
	}
}
