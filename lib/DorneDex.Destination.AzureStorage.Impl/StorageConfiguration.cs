using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage.Impl
{
	/// <summary>
	/// The Azure Storage settings as the older plug-in (Microsoft.Azure.Storage.Blob) reads them:
	/// the same container, endpoint and account keys as the current one, building this plug-in's
	/// destination.
	/// </summary>
	public class StorageConfiguration : AzureStorage2.Impl.StorageConfiguration
	{
		protected override IConfigurationInfo<IConfiguration> DoCreateConfigurationInfo()
		{
			return new StorageConfigurationInfo(this);
		}

		protected override IDestination DoCreateDestination()
		{
			return new StorageDestination(this);
		}

		protected override IConfiguration DoCreateInstance()
		{
			return new StorageConfiguration { Id = Id, Name = Name };
		}
	}
}
