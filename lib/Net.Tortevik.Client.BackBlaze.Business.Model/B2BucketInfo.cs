using Newtonsoft.Json;

namespace Net.Tortevik.Client.BackBlaze.Business.Model
{
	/// <summary>A bucket as b2_list_buckets and b2_create_bucket describe it.</summary>
	public class B2BucketInfo
	{
		[JsonProperty("bucketId")]
		public string BucketId { get; set; }

		[JsonProperty("bucketName")]
		public string BucketName { get; set; }

		[JsonProperty("bucketType")]
		public string BucketType { get; set; }
	}
}
