/*
 * Root of a product's customisation: a subclass returns each product part and the UI culture.
 */
using System.Globalization;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public abstract class ProductProviderBase : IProductProvider
	{
		/// <summary>
		/// Set only through the internal setter, by ProviderPoint.LoadProductProvider, which links
		/// the provider back to its entry.
		/// </summary>
		public ProviderPoint ProviderPoint { get; internal set; }

		public abstract IProductInfo ProductInfo { get; }

		public abstract IProductMessages ProductMessages { get; }

		public abstract IProductImages ProductImages { get; }

		public abstract ICommunicationInfo CommunicationInfo { get; }

		public abstract IEnvironmentInfo EnvironmentInfo { get; }

		public abstract IProductInstallationActions ProductInstallationActions { get; }

		public abstract CultureInfo CurrentUiCulture { get; set; }
	}
}
