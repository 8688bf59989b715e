using System;
using Net.Tortevik.Client.GoogleDrive.Business.Model;

namespace Net.Tortevik.Client.GoogleDrive.Business.Interaction
{
	/// <summary>Creates a folder (files.insert with the folder MIME type and no content).</summary>
	public class DriveFolderCreateRequest : DriveRequest<DriveFileInfo>
	{
		public DriveFolderCreateRequest(DriveFolderShortInfo folderInfo)
		{
			// Null is refused here so that Run and ToString can read FolderInfo without checking
			// it.
			FolderInfo = folderInfo ?? throw new ArgumentNullException(nameof(folderInfo));
		}

		public DriveFolderShortInfo FolderInfo { get; }

		protected internal override DriveFileInfo Run(DriveClient client)
		{
			using (var response = client.Send(() =>
			{
				// The request and its content are built inside the factory because a sent
				// HttpRequestMessage cannot be sent again.
				var request = client.CreateRequest("POST", "drive/v2/files");
				request.Content = DriveClient.JsonContent(FolderInfo);
				return request;
			}))
			{
				return DriveClient.Read<DriveFileInfo>(response);
			}
		}

		public override string ToString()
		{
			return "POST files (folder " + FolderInfo.Title + ")";
		}
	}
}
