using System;

namespace Net.Tortevik.Client.GoogleDrive.Business.Interaction
{
	/// <summary>Deletes an item for good, past the trash (files.delete); answers true.</summary>
	public class DriveItemDeleteRequest : DriveRequest<bool>
	{
		public DriveItemDeleteRequest(string fileId)
		{
			FileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
		}

		public string FileId { get; }

		protected internal override bool Run(DriveClient client)
		{
			// The id is escaped as a path segment. The body is never read, and the answer is true
			// whenever Send returns.
			using (client.Send(() => client.CreateRequest("DELETE", "drive/v2/files/" + Uri.EscapeDataString(FileId))))
			{
				return true;
			}
		}

		public override string ToString()
		{
			return "DELETE files/" + FileId;
		}
	}
}
