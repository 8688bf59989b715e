/*
 * Turns a SitePage into an absolute Uri under the product's service home page, which is read from
 * ProductInfo on each use. Only the dashboard, secret-key and client-settings pages are handled;
 * any other page value throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Net.Tortevik.DorneDex.Provider.Business.Navigation
{
	internal class SiteNavigation
	{
		public const string DashboardParameterName = "dashboard";

		public const string KeyParameterName = "key";

		public const string ClientParameterName = "client";

		public IProductProvider ProductProvider { get; private set; }

		public SiteNavigation(IProductProvider productProvider)
		{
			this.ProductProvider = productProvider;
		}

		public Uri GetUri(SitePage sitePage, params KeyValuePair<string, string>[] parameters)
		{
			// This check runs before the switch, so every page kind throws
			// InvalidOperationException when ServiceHomePage is null or empty.
			if (string.IsNullOrEmpty(this.HomePage))
			{
				throw new InvalidOperationException("Home page is not specified");
			}
			Uri result;
			switch (sitePage)
			{
			case SitePage.Dashboard:
				// With home page H this gives H/dashboard; new Uri throws UriFormatException if H
				// is not an absolute URI.
				result = new Uri(string.Format("{0}/{1}", this.HomePage, "dashboard"));
				break;
			case SitePage.SecretKeyPage:
				// Appends a bare key query with no value, giving H?key.
				result = new Uri(string.Format("{0}?{1}", this.HomePage, "key"));
				break;
			case SitePage.ClientSettings:
				// A params array is null only if a caller passes null explicitly. With no
				// arguments it is empty, FirstOrDefault returns a default pair whose Value is
				// null, and the result is H?client= .
				if (parameters != null)
				{
					string clientParameter = (from x in parameters
					where x.Key == "client"
					select x).FirstOrDefault<KeyValuePair<string, string>>().Value;
					result = new Uri(string.Format("{0}?{1}={2}", this.HomePage, "client", clientParameter ?? string.Empty));
				}
				else
				{
					result = new Uri(this.HomePage);
				}
				break;
			default:
				throw new InvalidOperationException("SitePage is not specified");
			}
			return result;
		}

		/// <summary>
		/// Both link texts return the product's ServiceName.
		/// </summary>
		public string PageWithSecretKeyText
		{
			get
			{
				return this.ProductProvider.ProductInfo.ServiceName;
			}
		}

		public string PageDashboardText
		{
			get
			{
				return this.ProductProvider.ProductInfo.ServiceName;
			}
		}

		public string HomePage
		{
			get
			{
				return this.ProductProvider.ProductInfo.ServiceHomePage;
			}
		}
	}
}
