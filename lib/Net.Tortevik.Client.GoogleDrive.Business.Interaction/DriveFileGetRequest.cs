using System;
using System.Net;
using Net.Tortevik.Client.GoogleDrive.Business.Model;

namespace Net.Tortevik.Client.GoogleDrive.Business.Interaction
{
	/// <summary>
	/// An item's metadata by its id (files.get). An item that is not there answers an empty
	/// description (null Id), not an error.
	/// </summary>
	public class DriveFileGetRequest : DriveRequest<DriveFileInfo>
	{
		public DriveFileGetRequest(string fileId)
		{
			FileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
		}

		public string FileId { get; }

		protected internal override DriveFileInfo Run(DriveClient client)
		{
			using (var response = client.Send(() => client.CreateRequest("GET", "drive/v2/files/" + Uri.EscapeDataString(FileId)), HttpStatusCode.NotFound))
			{
				return response.StatusCode == HttpStatusCode.NotFound ? new DriveFileInfo() : DriveClient.Read<DriveFileInfo>(response);
			}
		}

		public override string ToString()
		{
			return "GET files/" + FileId;
		}
	}
}
