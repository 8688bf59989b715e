using Newtonsoft.Json;

namespace Net.Tortevik.Client.YandexDisk.Business.Model
{
	/// <summary>The owner of the disk: login and the name shown.</summary>
	public class YDUser
	{
		[JsonProperty("login")]
		public string Login { get; set; }

		[JsonProperty("display_name")]
		public string DisplayName { get; set; }
	}
}
