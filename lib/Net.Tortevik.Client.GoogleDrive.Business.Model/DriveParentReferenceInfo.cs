namespace Net.Tortevik.Client.GoogleDrive.Business.Model
{
	/// <summary>A reference to a folder that holds an item (the API's parent reference).</summary>
	public class DriveParentReferenceInfo
	{
		public string Id { get; set; }
	}
}
