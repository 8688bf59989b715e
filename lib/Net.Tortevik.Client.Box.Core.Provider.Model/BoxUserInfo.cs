using Newtonsoft.Json;

namespace Net.Tortevik.Client.Box.Core.Provider.Model
{
	/// <summary>The signed-in Box user (GET /2.0/users/me): the name shown and the login (e-mail).</summary>
	public class BoxUserInfo
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("login")]
		public string Login { get; set; }
	}
}
