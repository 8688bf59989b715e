using Net.Tortevik.Client.Common.Model;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.OneDrive.Business.Model
{
	/// <summary>The signed-in user.</summary>
	public class OneDriveUserInfo : IServiceData
	{
		/// <summary>
		/// These names must match the service's JSON fields, not the property names.
		/// </summary>
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
