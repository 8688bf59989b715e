using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl
{
	/// <summary>Names the destination by its service (and site), and a job's place in it by the folder path.</summary>
	public class OneDrive4BusinessConfigurationPresenter : ConfigurationPresenterBase
	{
		public OneDrive4BusinessConfigurationPresenter(IConfiguration configuration)
			: base(configuration)
		{
		}

		protected override string DoCreateName()
		{
			var endPoint = (Configuration as OneDrive4BusinessConfiguration)?.EndPoint;
			return string.IsNullOrEmpty(endPoint) ? "OneDrive for Business" : "OneDrive for Business: " + endPoint;
		}

		protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
		{
			var path = jobDestinationInfo?.Path?.Trim('/', '\\');
			return string.IsNullOrEmpty(path) ? Configuration.Name : Configuration.Name + ":" + path;
		}
	}
}
