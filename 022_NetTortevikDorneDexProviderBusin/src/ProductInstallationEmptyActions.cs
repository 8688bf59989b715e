/*
 * Implements the installation-actions contract with no behaviour: the install, uninstall and
 * licensed hooks ignore their version, mode and arguments, and each matching IsOn…Defined flag
 * returns false.
 */
using System;
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Provider.Business
{

    public class ProductInstallationEmptyActions : IProductInstallationActions
    {
        /// <summary>
        /// Stores the provider exactly as passed, with no null check.
        /// </summary>
        public ProductInstallationEmptyActions(IProductProvider productProvider)
        {
            ProductProvider = productProvider;
        }

        public void OnInstall(Version version, SetupMode mode, params KeyValuePair<string, string>[] args)
        {
        }

        /// <summary>
        /// Always false, matching the empty OnInstall body.
        /// </summary>
        public bool IsOnInstallDefined { get { return false; } }

        public void OnUninstall(Version version, SetupMode mode, params KeyValuePair<string, string>[] args)
        {
        }

        public bool IsOnUninstallDefined { get { return false; } }

        public void OnLicensed(Version version, SetupMode mode, params KeyValuePair<string, string>[] args)
        {
        }

        public bool IsOnLicensedDefined { get { return false; } }

        public IProductProvider ProductProvider { get; }
    }
}
