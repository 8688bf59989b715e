using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	/// <summary>Names an Azure Storage configuration by its container.</summary>
	public class StorageConfigurationPresenter : ConfigurationPresenterBase
	{
		public StorageConfigurationPresenter(IConfiguration configuration)
			: base(configuration)
		{
		}

		protected override string DoCreateName()
		{
			return (Configuration as StorageConfiguration)?.ContainerName;
		}

		protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
		{
			var path = jobDestinationInfo?.Path;
			var container = (Configuration as StorageConfiguration)?.ContainerName;
			// Joins the container and the trimmed path: container "bk" with path "/daily/" gives
			// "bk/daily".
			return string.IsNullOrEmpty(path) ? container : container + "/" + path.Trim('/', '\\');
		}
	}
}
