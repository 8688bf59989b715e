using System.Collections.Generic;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.YandexDisk.Business.Model
{
	/// <summary>One page of a folder's content: the items, and where the page is in the whole.</summary>
	public class YDResourceList
	{
		[JsonProperty("items")]
		public List<YDResource> Items { get; set; }

		[JsonProperty("total")]
		public int Total { get; set; }

		[JsonProperty("offset")]
		public int Offset { get; set; }
	}
}
