using System;
using Net.Tortevik.Client.Common.Model;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.OneDrive.Business.Model
{
	/// <summary>
	/// A file or folder of the drive as Live Connect describes it (type "file", "folder", "album"...);
	/// the Graph helper fills it from Graph's drive items too.
	/// </summary>
	public class OneDriveFileItemInfo : IServiceData
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("parent_id")]
		public string ParentId { get; set; }

		[JsonProperty("size")]
		public long Size { get; set; }

		[JsonProperty("created_time")]
		public DateTime CreatedTime { get; set; }

		[JsonProperty("updated_time")]
		public DateTime UpdatedTime { get; set; }

		/// <summary>The item's path from the drive's root, when the service gave it (Graph).</summary>
		[JsonIgnore]
		public string Path { get; set; }

		public override string ToString()
		{
			return $"{Type} \"{Name}\" ({Id})";
		}
	}
}
