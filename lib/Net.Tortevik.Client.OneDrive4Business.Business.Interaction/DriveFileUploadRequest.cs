using System;
using System.IO;
using System.Net;
using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.Client.OneDrive4Business.Business.Service;
using RestSharp;
using Handler = Net.Tortevik.Client.OneDrive.Business.Service.RequestHandler;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Interaction
{
	/// <summary>
	/// PUT v2.0/drive/items/{folderId}/children/{filename}/content with the stream as body; the
	/// reply is the stored file.
	/// </summary>
	public class DriveFileUploadRequest : IOneDrive4BusinessRequest<DriveFileItemInfo>
	{
		public DriveFileUploadRequest(string folderId, string fileName, Stream stream)
		{
			FolderId = folderId;
			FileName = fileName;
			Stream = stream;
		}

		public string FolderId { get; }

		public string FileName { get; }

		public Stream Stream { get; }

		public Func<bool> CancellationPending { get; set; }

		public event EventHandler<DriveUploadProgressEventArgs> UploadProgress;

		public OneDrive4BusinessResponse<DriveFileItemInfo> Execute(OneDrive4BusinessClient client)
		{
			var body = Handler.ReadBody(Stream, p => UploadProgress?.Invoke(this, new DriveUploadProgressEventArgs(p)), CancellationPending);
			var request = DriveRequest<DriveFileItemInfo>.Resource(ServiceDefs.Drive.FileUploadResource, Method.PUT);
			request.AddUrlSegment(ServiceDefs.Drive.FolderIdParameterName, FolderId);
			request.AddUrlSegment(ServiceDefs.Drive.FileNameParameterName, FileName);
			request.AddParameter("application/octet-stream", body, ParameterType.RequestBody);
			return new OneDrive4BusinessResponse<DriveFileItemInfo>(
				RequestHandler.Request<DriveFileItemInfo>(client.RestClient, request, client.Authenticator.GetToken, HttpStatusCode.OK, HttpStatusCode.Created));
		}
	}
}
