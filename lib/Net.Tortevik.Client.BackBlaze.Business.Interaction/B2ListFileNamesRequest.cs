using Net.Tortevik.Client.BackBlaze.Business.Model;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Client.BackBlaze.Business.Interaction
{
	/// <summary>b2_list_file_names: one page of a bucket's names, from StartFileName on, under Prefix.</summary>
	public class B2ListFileNamesRequest : B2Request<B2FileNames>
	{
		public B2ListFileNamesRequest(string bucketId)
		{
			BucketId = bucketId;
		}

		public string BucketId { get; }

		public string StartFileName { get; set; }

		public int? MaxFileCount { get; set; }

		public string Prefix { get; set; }

		public string Delimiter { get; set; }

		internal override B2FileNames Perform(BackBlazeClient client)
		{
			var body = new JObject { ["bucketId"] = BucketId };
			// Null and empty values are left out of the body, so the service uses its own defaults
			// for them.
			if (!string.IsNullOrEmpty(StartFileName)) body["startFileName"] = StartFileName;
			if (MaxFileCount.HasValue) body["maxFileCount"] = MaxFileCount.Value;
			if (!string.IsNullOrEmpty(Prefix)) body["prefix"] = Prefix;
			if (!string.IsNullOrEmpty(Delimiter)) body["delimiter"] = Delimiter;
			// The body is built once and sent again unchanged if Post retries after an expired
			// token.
			return client.Post("b2_list_file_names", auth => body).ToObject<B2FileNames>();
		}
	}
}
