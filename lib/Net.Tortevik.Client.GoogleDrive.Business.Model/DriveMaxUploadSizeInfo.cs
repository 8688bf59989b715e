namespace Net.Tortevik.Client.GoogleDrive.Business.Model
{
	/// <summary>The largest file of a type ("*" for any) the drive takes, in bytes.</summary>
	public class DriveMaxUploadSizeInfo
	{
		public string Type { get; set; }

		public long? Size { get; set; }
	}
}
