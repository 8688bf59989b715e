using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>Names an Amazon S3 or S3-compatible configuration by its bucket.</summary>
	public class S3ConfigurationPresenter : ConfigurationPresenterBase
	{
		public S3ConfigurationPresenter(IConfiguration configuration)
			: base(configuration)
		{
		}

		protected override string DoCreateName()
		{
			// Gives null when the configuration is not an IS3Configuration.
			return (Configuration as IS3Configuration)?.BucketName;
		}

		protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
		{
			var path = (jobDestinationInfo as IS3JobDestination)?.Path;
			var bucket = (Configuration as IS3Configuration)?.BucketName;
			// Slashes at both ends of the path are dropped, e.g. bucket "backups" and path
			// "/daily/" give "backups/daily". An empty path gives the bucket alone.
			return string.IsNullOrEmpty(path) ? bucket : bucket + "/" + path.Trim('/');
		}
	}
}
