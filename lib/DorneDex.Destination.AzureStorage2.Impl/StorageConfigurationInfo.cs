using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	/// <summary>Exposes the settings of a StorageConfiguration through the shared base class.</summary>
	public class StorageConfigurationInfo : ConfigurationInfoBase<StorageConfiguration>
	{
		public StorageConfigurationInfo(StorageConfiguration configuration)
			: base(configuration)
		{
		}
	}
}
