using System;
using System.IO;
using System.Net;
using Net.Tortevik.Client.OneDrive.Business.Model;
using Net.Tortevik.Client.OneDrive.Business.Service;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Interaction
{
	/// <summary>
	/// PUT {folderId}/files/{name}?overwrite=true with the stream as body (streamed), then reads the stored
	/// file's description back (the upload's reply carries only its id).
	/// </summary>
	public class OneDriveFileUploadRequest : IOneDriveRequest<OneDriveFileItemInfo>
	{
		public OneDriveFileUploadRequest(string folderId, string fileName, Stream stream)
		{
			FolderId = folderId;
			FileName = fileName;
			Stream = stream;
		}

		public string FolderId { get; }

		public string FileName { get; }

		public Stream Stream { get; }

		public Func<bool> CancellationPending { get; set; }

		public event EventHandler<OneDriveUploadProgressEventArgs> UploadProgress;

		public OneDriveResponse<OneDriveFileItemInfo> Execute(OneDriveClient client)
		{
			// Both parts are escaped as single segments; overwrite=true replaces a file of the
			// same name.
			var request = new RestRequest(Uri.EscapeDataString(FolderId) + "/files/" + Uri.EscapeDataString(FileName), Method.PUT)
				.AddParameter("overwrite", "true", ParameterType.QueryString);
			// Only the bytes from the current position to the end are sent, so the stream must
			// report its Length.
			var stored = RequestHandler.Upload<OneDriveFileItemInfo>(client.RestClient, request, Stream, Stream.Length - Stream.Position,
				client.Authenticator.GetToken, p => UploadProgress?.Invoke(this, new OneDriveUploadProgressEventArgs(p)), CancellationPending, null,
				HttpStatusCode.OK, HttpStatusCode.Created);
			// A second request reads the full description by the id the upload returned.
			return client.Execute(new OneDriveItemInfoRequest(stored.Id));
		}
	}
}
