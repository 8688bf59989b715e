using System.Collections.Generic;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.BackBlaze.Business.Model
{
	/// <summary>One page of b2_list_file_names: the entries, and the name to start the next page from (null on the last).</summary>
	public class B2FileNames
	{
		[JsonProperty("files")]
		public List<B2FileData> Files { get; set; } = new List<B2FileData>();

		[JsonProperty("nextFileName")]
		public string NextFileName { get; set; }
	}
}
