/*
 * Base for a product's descriptive data: subclasses give names, identifiers and the service home
 * page, and this class derives page links from them. Optional pages default to null and texts to
 * empty, so callers must handle both. GetSitePageLocation maps a SitePage to a path and query on a
 * given home page. ServiceLogPage builds a log link whose parameters pass through EncryptString.
 */
using Net.Tortevik.DorneDex.Provider.Business.Navigation;
using Net.Tortevik.DorneDex.Tools.Encryption;
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public abstract class ProductInfoBase : IProductInfo
	{
		public IProductProvider ProductProvider { get; protected set; }

		public abstract string ProducerName { get; }

		public abstract string ProductName { get; }

		public abstract string ProductShortName { get; }

		public abstract string ServiceName { get; }

		public abstract int ProducerId { get; }

		public abstract string ServiceMailFrom { get; }

		public abstract string ServiceHomePage { get; }

		public abstract string SoftwareUpdateGuid { get; }

		/// <summary>
		/// Null here signals that the product has no such page; BuyPage, FeaturesPage, LicensePage
		/// and ThankYouPage follow the same rule.
		/// </summary>
		public virtual string SupportHomePage
		{
			get
			{
				return null;
			}
		}

		public virtual string DownloadPage
		{
			get
			{
				// Adds a slash, so home page H gives H/download; if H already ends in a slash, the
				// result has two.
				return this.ServiceHomePage + "/download";
			}
		}

		public virtual string BuyPage
		{
			get
			{
				return null;
			}
		}

		public virtual string FeaturesPage
		{
			get
			{
				return null;
			}
		}

		public virtual string LicensePage
		{
			get
			{
				return null;
			}
		}

		public virtual string ThankYouPage
		{
			get
			{
				return null;
			}
		}

		public virtual string OriginalServiceHomePage
		{
			get
			{
				return "http://dornedex.com";
			}
		}

		public string GetSitePageLocation(string homePage, SitePage sitePage, params KeyValuePair<string, string>[] queryPairs)
		{
			// For SecretKeyPage the sub-location is computers?key=1; the '?' is at index 9, so
			// Path becomes computers and Query becomes key=1.
			string subLocation = ProductInfoBase.GetSubLocation(sitePage);
			int queryStart = subLocation.IndexOf('?');
			// Setting Path replaces any path that homePage already has, so only its scheme, host
			// and port are kept.
			UriBuilder uriBuilder = new UriBuilder(homePage)
			{
				Path = queryStart < 0 ? subLocation : subLocation.Substring(0, queryStart)
			};
			if (queryStart >= 0)
			{
				uriBuilder.Query = subLocation.Substring(queryStart + 1);
			}
			// When pairs are given, they replace the query taken from the sub-location;
			// SecretKeyPage with pairs therefore drops key=1.
			if (queryPairs != null && queryPairs.Length > 0)
			{
				uriBuilder.Query = string.Join("&", from x in queryPairs
				select x.Key + "=" + x.Value);
			}
			return uriBuilder.Uri.ToString();
		}

		/// <summary>
		/// Pages without a case, including ClientSettings, map to an empty path, so the result is
		/// the root of the home page.
		/// </summary>
		private static string GetSubLocation(SitePage sitePage)
		{
			string result;
			switch (sitePage)
			{
			case SitePage.Computers:
				result = "computers";
				break;
			case SitePage.Dashboard:
				result = "dashboard";
				break;
			case SitePage.SecretKeyPage:
				result = "computers?key=1";
				break;
			case SitePage.ThankYou:
				result = "thankyou";
				break;
			default:
				result = string.Empty;
				break;
			}
			return result;
		}

		public virtual string ServiceLogPage(int agentId, string agentName, string agentKey)
		{
			// Invariant culture keeps the id as plain digits before EncryptString. A null or empty
			// name or key skips EncryptString and becomes an empty parameter value.
			string arg = agentId.ToString(CultureInfo.InvariantCulture).EncryptString(false);
			string arg2 = string.IsNullOrEmpty(agentName) ? string.Empty : agentName.EncryptString(false);
			string arg3 = string.IsNullOrEmpty(agentKey) ? string.Empty : agentKey.EncryptString(false);
			// No separator is inserted, so home page H gives Hc/log/?id=... unless H ends with a
			// slash.
			return string.Format("{0}c/log/?id={1}&name={2}&key={3}", this.ServiceHomePage, arg, arg2, arg3);
		}

		/// <summary>
		/// Empty by default, meaning no job-creation page; agentKey is ignored here.
		/// </summary>
		public virtual string GetJobCreatePage(string agentKey)
		{
			return string.Empty;
		}

		public virtual string SoftwareUpdateFolder
		{
			get
			{
				// Defaults to the producer name.
				return this.ProducerName;
			}
		}

		public virtual string Copyright
		{
			get
			{
				return string.Empty;
			}
		}

		public virtual string CopyrightSecurityText
		{
			get
			{
				return string.Empty;
			}
		}

		public virtual string BlogHomePage
		{
			get
			{
				return null;
			}
		}

		public virtual string SubscriptionInfoPage
		{
			get
			{
				return null;
			}
		}

		public virtual bool IsBlogLinksAvailable
		{
			get
			{
				return false;
			}
		}

		public virtual string KnowlegeBasePageFormat
		{
			get
			{
				return null;
			}
		}

		public virtual bool IsAllowEditJobs
		{
			get
			{
				return false;
			}
		}

		protected ProductInfoBase(IProductProvider productProvider)
		{
			this.ProductProvider = productProvider;
		}

		/// <summary>
		/// Null by default; appKey and message are ignored unless a subclass overrides this method.
		/// </summary>
		public virtual string GetSupportHelpPage(string appKey, string message)
		{
			return null;
		}
	}
}
