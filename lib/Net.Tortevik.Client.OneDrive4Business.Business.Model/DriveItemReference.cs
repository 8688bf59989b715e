using Newtonsoft.Json;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Model
{
	/// <summary>Where an item lies: its parent's id and path.</summary>
	public class DriveItemReference
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("path")]
		public string Path { get; set; }
	}
}
