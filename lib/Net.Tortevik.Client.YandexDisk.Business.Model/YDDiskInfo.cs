using Newtonsoft.Json;

namespace Net.Tortevik.Client.YandexDisk.Business.Model
{
	/// <summary>The disk (GET /v1/disk/): its owner and space.</summary>
	public class YDDiskInfo
	{
		[JsonProperty("user")]
		public YDUser User { get; set; }

		[JsonProperty("total_space")]
		public long TotalSpace { get; set; }

		[JsonProperty("used_space")]
		public long UsedSpace { get; set; }
	}
}
