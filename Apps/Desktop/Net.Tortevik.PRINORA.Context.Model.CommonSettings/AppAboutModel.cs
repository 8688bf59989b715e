using System.Reflection;
using Net.Tortevik.DorneDex.Provider.Context;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.CommonSettings
{
	/// <summary>What the About and update windows show: the product, this app's version and the licence kind.</summary>
	public class AppAboutModel
	{
		public AppAboutModel(LicenseType? licenseType = null)
		{
			LicenseType = licenseType;
		}

		public string ProductName => ProductInfo.ProductProvider.ProductInfo.ProductName;

		public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

		/// <summary>The licence kind the service last told (null: not known yet).</summary>
		public LicenseType? LicenseType { get; }
	}
}
