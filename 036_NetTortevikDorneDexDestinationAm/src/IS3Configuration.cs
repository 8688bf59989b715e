namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>Amazon S3 destination configuration interface.</summary>
	public interface IS3Configuration
	{
		/// <summary>The bucket name.</summary>
		/// <value>The name of the bucket.</value>
		string BucketName { get; set; }
	}
}
