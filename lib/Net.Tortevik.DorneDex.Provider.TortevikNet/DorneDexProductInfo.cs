using System;
using Net.Tortevik.DorneDex.Provider.Business;

namespace Net.Tortevik.DorneDex.Provider.TortevikNet
{
	/// <summary>
	/// Names and web pages of the product. Producer and product names make the settings folder
	/// (CommonApplicationData\Tortevik.NET\SQLBackupAndFTP) and are the watchdog's CompanyName
	/// and AppName; the web addresses come from the setting ServiceHomePage (and SupportHomePage),
	/// so they can point at this machine.
	/// </summary>
	public class DorneDexProductInfo : ProductInfoBase
	{
		public const string DefaultServiceHomePage = "https://dornedex.com";

		private readonly ProviderSettings _settings;

		public DorneDexProductInfo(ProductProvider productProvider)
			: base(productProvider)
		{
			_settings = productProvider.Settings;
		}

		public override string ProducerName
		{
			get { return _settings.Get("CompanyName", "Tortevik.NET"); }
		}

		public override string ProductName
		{
			get { return _settings.Get("AppName", "SQLBackupAndFTP"); }
		}

		public override string ProductShortName
		{
			get { return "DorneDex"; }
		}

		public override string ServiceName
		{
			get { return "DorneDex"; }
		}

		public override int ProducerId
		{
			get { return 1; }
		}

		public override string ServiceMailFrom
		{
			get { return _settings.Get(nameof(ServiceMailFrom), "noreply@dornedex.com"); }
		}

		/// <summary>
		/// Without a trailing slash: callers append "/weblog", "/download"...
		/// </summary>
		public override string ServiceHomePage
		{
			get { return _settings.Get(nameof(ServiceHomePage), DefaultServiceHomePage).TrimEnd('/'); }
		}

		public override string SupportHomePage
		{
			get { return _settings.Get(nameof(SupportHomePage), ServiceHomePage + "/support"); }
		}

		public override string FeaturesPage
		{
			get { return ServiceHomePage + "/features"; }
		}

		public override string BuyPage
		{
			get { return ServiceHomePage + "/pricing"; }
		}

		public override string SoftwareUpdateGuid
		{
			get { return "9d3c1f52-8a47-4e0b-b6d1-2c5e7a90f4b8"; }
		}

		public override string Copyright
		{
			get { return "Copyright © " + DateTime.Now.Year + " " + ProducerName; }
		}
	}
}
