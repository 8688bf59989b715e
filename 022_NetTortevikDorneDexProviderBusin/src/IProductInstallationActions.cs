/*
 * Declares install, uninstall and licensing hooks, each taking a version, a normal or silent setup
 * mode and optional name/value arguments; each hook has a matching Is...Defined flag that callers
 * can check before calling it.
 */
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Provider.Business
{
    public interface IProductInstallationActions
    {
        void OnInstall(System.Version version, SetupMode mode, params KeyValuePair<string, string>[] args);
        bool IsOnInstallDefined { get; }
        void OnUninstall(System.Version version, SetupMode mode, params KeyValuePair<string, string>[] args);
        bool IsOnUninstallDefined { get; }
        void OnLicensed(System.Version version, SetupMode mode, params KeyValuePair<string, string>[] args);
        bool IsOnLicensedDefined { get; }
        IProductProvider ProductProvider { get; }
    }

    public enum SetupMode
    {
        Normal,
        Silent
    }
}
