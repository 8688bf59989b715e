using Net.Tortevik.Client.Common.Model;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Model
{
	/// <summary>The site's drive: its id and owner.</summary>
	public class DriveInfo : IServiceData
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("owner")]
		public DriveIdentitySet Owner { get; set; }
	}
}
