using Net.Tortevik.Client.YandexDisk.Business.Interaction;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>Names a Yandex Disk destination by its owner (the name shown, else the login).</summary>
	public class YDConfigurationPresenter : ConfigurationPresenterBase
	{
		public YDConfigurationPresenter(IConfiguration configuration)
			: base(configuration)
		{
		}

		protected override string DoCreateName()
		{
			var user = YDConnection.CreateClient((YDConfiguration)Configuration).Execute(new YDGetDiskInfoRequest()).Data.User;
			return user?.DisplayName?.Trim() ?? user?.Login;
		}

		/// <summary>"name:path" with the path's leading separators dropped; the name alone at the root.</summary>
		protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
		{
			var path = jobDestinationInfo?.Path;
			return string.IsNullOrEmpty(path) ? Configuration.Name : Configuration.Name + ":" + path.TrimStart(YDFileHandler.Delimiters);
		}
	}
}
