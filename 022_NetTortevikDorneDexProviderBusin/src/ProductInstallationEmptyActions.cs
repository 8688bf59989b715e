using System;
using Net.Tortevik.DorneDex.Provider.Administration;
using Net.Tortevik.DorneDex.Provider.Business.Products;

namespace Net.Tortevik.DorneDex.Provider.Business
{

    public class ProductInstallationEmptyActions : IProductInstallationActions
    {
        public ProductInstallationEmptyActions(IProductProvider productProvider)
        {
            ProductProvider = productProvider;
        }

        /// <summary>
        /// Intentionally empty: installing this product runs no steps for any version or mode.
        /// </summary>
        public void OnInstall(Version version, SetupMode mode)
        {
        }

        /// <summary>
        /// Always false, so callers checking this flag can tell that OnInstall does nothing for
        /// this product.
        /// </summary>
        public bool IsOnInstallDefined { get { return false; } }

        public void OnUninstall(Version version, SetupMode mode)
        {
        }

        public IProductProvider ProductProvider { get; }
    }
}
