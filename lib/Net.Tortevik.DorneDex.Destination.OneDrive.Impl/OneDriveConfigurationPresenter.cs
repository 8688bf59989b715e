using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl
{
	/// <summary>Names the destination by its service (and site), and a job's place in it by the folder path.</summary>
	public class OneDriveConfigurationPresenter : ConfigurationPresenterBase
	{
		public OneDriveConfigurationPresenter(IConfiguration configuration)
			: base(configuration)
		{
		}

		protected override string DoCreateName()
		{
			return "OneDrive";
		}

		protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
		{
			var path = jobDestinationInfo?.Path?.Trim('/', '\\');
			return string.IsNullOrEmpty(path) ? Configuration.Name : Configuration.Name + ":" + path;
		}
	}
}
