using Newtonsoft.Json;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Model
{
	/// <summary>A user or application: its id and display name.</summary>
	public class DriveIdentity
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("displayName")]
		public string DisplayName { get; set; }
	}
}
