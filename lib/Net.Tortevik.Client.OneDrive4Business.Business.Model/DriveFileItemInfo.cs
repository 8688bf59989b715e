using System;
using Net.Tortevik.Client.Common.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Model
{
	/// <summary>A drive item of the site's drive; Type is "folder" or "file" by its facet.</summary>
	public class DriveFileItemInfo : IServiceData
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("size")]
		public long Size { get; set; }

		[JsonProperty("createdDateTime")]
		public DateTime CreatedDateTime { get; set; }

		[JsonProperty("lastModifiedDateTime")]
		public DateTime LastModifiedDateTime { get; set; }

		[JsonProperty("parentReference")]
		public DriveItemReference ParentReference { get; set; }

		/// <summary>
		/// Facets are kept raw; only whether each one is present is used here.
		/// </summary>
		[JsonProperty("folder")]
		public JObject Folder { get; set; }

		[JsonProperty("file")]
		public JObject File { get; set; }

		/// <summary>
		/// The folder facet wins if both are present; an item with neither reports "item".
		/// </summary>
		[JsonIgnore]
		public string Type => Folder != null ? "folder" : File != null ? "file" : "item";

		public override string ToString()
		{
			return $"{Type} \"{Name}\" ({Id})";
		}
	}
}
