using System;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.Box.Core.Provider.Model
{
	/// <summary>A file or folder as Box describes it: type ("file" or "folder"), id, name, size and times.</summary>
	public class BoxItem
	{
		public const string FileType = "file";
		public const string FolderType = "folder";

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("size")]
		public long Size { get; set; }

		[JsonProperty("sha1")]
		public string Sha1 { get; set; }

		[JsonProperty("created_at")]
		public DateTime? CreatedAt { get; set; }

		[JsonProperty("modified_at")]
		public DateTime? ModifiedAt { get; set; }

		[JsonIgnore]
		public bool IsFolder => Type == FolderType;

		public override string ToString() => $"{Type} {Id} \"{Name}\" ({Size})";
	}
}
