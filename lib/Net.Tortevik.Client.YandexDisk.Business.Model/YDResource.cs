using System;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.YandexDisk.Business.Model
{
	/// <summary>A file or folder on the disk ("file" or "dir"); a folder read with its content carries it in Embedded.</summary>
	public class YDResource
	{
		public const string DirType = "dir";

		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>The disk's path of it, "disk:/a/b".</summary>
		[JsonProperty("path")]
		public string Path { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("size")]
		public long Size { get; set; }

		[JsonProperty("md5")]
		public string Md5 { get; set; }

		[JsonProperty("created")]
		public DateTime? Created { get; set; }

		[JsonProperty("modified")]
		public DateTime? Modified { get; set; }

		[JsonProperty("_embedded")]
		public YDResourceList Embedded { get; set; }

		[JsonIgnore]
		public bool IsDir => Type == DirType;
	}
}
