using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	/// <summary>Wraps an Amazon S3 configuration for the base configuration-info handling.</summary>
	internal class S3ConfigurationInfo : ConfigurationInfoBase<S3Configuration>
	{
		public S3ConfigurationInfo(S3Configuration configuration)
			: base(configuration)
		{
		}
	}
}
