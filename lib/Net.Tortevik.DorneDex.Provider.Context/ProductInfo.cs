using Net.Tortevik.DorneDex.Provider.Business;

namespace Net.Tortevik.DorneDex.Provider.Context
{
	/// <summary>
	/// The product provider of this process: the one named by DorneDex.Provider.xml beside the
	/// library, or the default provider when the file names none. Loaded once, on first use.
	/// </summary>
	public static class ProductInfo
	{
		private static readonly object SyncRoot = new object();

		private static volatile IProductProvider _productProvider;

		public static IProductProvider ProductProvider
		{
			get
			{
				if (_productProvider == null)
				{
					lock (SyncRoot)
					{
						if (_productProvider == null)
						{
							// Assigned only once loading returns; if it throws, the next call tries again.
							_productProvider = new ProviderPoint(ProviderEntry.Load()).LoadProductProvider();
						}
					}
				}
				return _productProvider;
			}
		}
	}
}
