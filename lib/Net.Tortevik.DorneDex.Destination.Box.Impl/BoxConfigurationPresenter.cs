using Net.Tortevik.Client.Box.Core.Provider;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>Names a Box destination by its account (the user's name, else the login).</summary>
	public class BoxConfigurationPresenter : ConfigurationPresenterBase
	{
		public BoxConfigurationPresenter(IConfiguration configuration)
			: base(configuration)
		{
		}

		protected override string DoCreateName()
		{
			var user = new BoxUserInfoRequest().Execute(BoxConnection.CreateClient((BoxConfiguration)Configuration)).Data;
			return string.IsNullOrEmpty(user.Name) ? user.Login : user.Name;
		}

		/// <summary>"name:path" with the path's leading separators dropped; the name alone at the root.</summary>
		protected override string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo)
		{
			var path = jobDestinationInfo?.Path;
			return string.IsNullOrEmpty(path) ? Configuration.Name : Configuration.Name + ":" + path.TrimStart(BoxFileHandler.Delimiters);
		}
	}
}
