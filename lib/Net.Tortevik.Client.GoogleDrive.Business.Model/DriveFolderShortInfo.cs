namespace Net.Tortevik.Client.GoogleDrive.Business.Model
{
	/// <summary>The metadata of a new folder: a title and parents, with the folder MIME type.</summary>
	public class DriveFolderShortInfo : DriveFileShortInfo
	{
		public const string FolderMimeType = "application/vnd.google-apps.folder";

		public string MimeType => FolderMimeType;
	}
}
