using Newtonsoft.Json;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Model
{
	/// <summary>The identities of a drive's owner.</summary>
	public class DriveIdentitySet
	{
		[JsonProperty("user")]
		public DriveIdentity User { get; set; }
	}
}
