using System;
using System.Net;

namespace Net.Tortevik.DorneDex.Defs.Communication.Ext
{
	public static class WebConnectionSettingsExt
	{
		/// <summary>
		/// Makes the settings the process's web proxy: a proxy connection sets
		/// WebRequest.DefaultWebProxy to the configured proxy; the default connection keeps the
		/// system's. <paramref name="onInitialized"/> gets the proxy in force and whether it is the
		/// default one.
		/// </summary>
		public static void Initialize(this WebConnectionSettings settings, Action<IWebProxy, bool> onInitialized = null)
		{
			if (settings == null) throw new ArgumentNullException(nameof(settings));
			if (settings.WebConnectionType == ConnectionType.Proxy && !string.IsNullOrEmpty(settings.WebProxySettings?.Address))
			{
				var proxy = settings.WebProxySettings.ToWebProxy();
				WebRequest.DefaultWebProxy = proxy;
				onInitialized?.Invoke(proxy, false);
			}
			else
			{
				onInitialized?.Invoke(WebRequest.DefaultWebProxy, true);
			}
		}
	}
}
