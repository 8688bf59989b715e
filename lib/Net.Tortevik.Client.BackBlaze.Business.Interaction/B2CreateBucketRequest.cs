using Net.Tortevik.Client.BackBlaze.Business.Model;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Client.BackBlaze.Business.Interaction
{
	/// <summary>b2_create_bucket: makes a bucket of the account.</summary>
	public class B2CreateBucketRequest : B2Request<B2BucketInfo>
	{
		public B2CreateBucketRequest(string bucketName, string bucketType)
		{
			BucketName = bucketName;
			BucketType = bucketType;
		}

		public string BucketName { get; }

		public string BucketType { get; }

		internal override B2BucketInfo Perform(BackBlazeClient client)
		{
			// The account id is taken from the authorization in use when the body is built, so a
			// retry after renewal sends the renewed account's id.
			return client.Post("b2_create_bucket", auth => new JObject
			{
				["accountId"] = auth.AccountId,
				["bucketName"] = BucketName,
				["bucketType"] = BucketType,
			}).ToObject<B2BucketInfo>();
		}
	}
}
