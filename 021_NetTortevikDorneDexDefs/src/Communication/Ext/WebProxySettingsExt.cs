using System.Linq;
using System.Net;

namespace Net.Tortevik.DorneDex.Defs.Communication.Ext
{
	public static class WebProxySettingsExt
	{
		public static WebProxy ToWebProxy(this WebProxySettings settings)
		{
			// A null BypassList becomes an empty array. A null Credentials falls back to the
			// process default credentials only when UseDefaultCredentials is set, otherwise to none.
			var proxy = new WebProxy(settings.Address)
			{
				BypassList = settings.BypassList != null ? settings.BypassList.ToArray() : new string[0],
				BypassProxyOnLocal = settings.BypassProxyOnLocal,
				UseDefaultCredentials = settings.UseDefaultCredentials,
				Credentials = settings.Credentials == null ? (settings.UseDefaultCredentials ? System.Net.CredentialCache.DefaultCredentials : null) : settings.Credentials.ToNetworkCredentials()
			};
			return proxy;
		}
	}
}
