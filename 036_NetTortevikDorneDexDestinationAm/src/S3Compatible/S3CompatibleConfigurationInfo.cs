/*
 * Wraps an S3CompatibleConfiguration in the shared ConfigurationInfoBase; the constructor passes
 * the configuration straight to the base.
 */
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible
{
	internal class S3CompatibleConfigurationInfo : ConfigurationInfoBase<S3CompatibleConfiguration>
	{
		public S3CompatibleConfigurationInfo(S3CompatibleConfiguration configuration)
			: base(configuration)
		{
		}
	}
}
