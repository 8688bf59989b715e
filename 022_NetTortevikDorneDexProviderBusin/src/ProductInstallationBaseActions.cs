/*
 * Runs a product's install, uninstall and licensing steps. Each public entry point calls a
 * protected virtual hook that does nothing here, and OnInstall first removes leftover files listed
 * by FilesToDelete. Subclasses override the hooks and the Is...Defined flags. By default those
 * flags are true for install and uninstall and false for licensing.
 */
using Net.Tortevik.DorneDex.Provider.Utility;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public class ProductInstallationBaseActions : IProductInstallationActions
	{
		private static Logger Log
		{
			get
			{
				return LogManager.GetCurrentClassLogger();
			}
		}

		protected virtual string[] FilesToDelete
		{
			get
			{
				// Builds a new one-element array on each read from PathTools.GetUpdatePathTools,
				// passing the product name as both arguments; an override can list other files or
				// return null to delete none.
				return new string[]
				{
					PathTools.GetUpdatePathTools(this.ProductProvider.ProductInfo.ProductName, this.ProductProvider.ProductInfo.ProductName)
				};
			}
		}

		public ProductInstallationBaseActions(IProductProvider productProvider)
		{
			this.ProductProvider = productProvider;
		}

		public void OnInstall(Version version, SetupMode mode, params KeyValuePair<string, string>[] args)
		{
			// Deletion runs before the hook, so DoOnInstall sees the listed files already removed.
			this.DeleteFiles();
			this.DoOnInstall(version, mode, args);
		}

		private void DeleteFiles()
		{
			// FilesToDelete is read twice, once for the null check and once for the loop, so an
			// override should return the same list each time.
			if (this.FilesToDelete != null)
			{
				foreach (string text in this.FilesToDelete)
				{
					// Each file is handled on its own: a missing file is skipped, and any
					// exception is logged and swallowed, so the remaining files and the install
					// hook still run.
					try
					{
						FileInfo fileInfo = new FileInfo(text);
						if (fileInfo.Exists)
						{
							ProductInstallationBaseActions.Log.Debug<string, string>("{0}. Deleting file... File: \"{1}\".", "DeleteFiles", fileInfo.FullName);
							fileInfo.Delete();
						}
					}
					catch (Exception exc)
					{
						ProductInstallationBaseActions.Log.Error(exc, "DeleteFiles");
					}
				}
			}
		}

		/// <summary>
		/// Empty hook that receives version, mode and args unchanged from OnInstall.
		/// </summary>
		protected virtual void DoOnInstall(Version version, SetupMode mode, params KeyValuePair<string, string>[] args)
		{
		}

		public virtual bool IsOnInstallDefined
		{
			get
			{
				return true;
			}
		}

		public void OnUninstall(Version version, SetupMode mode, params KeyValuePair<string, string>[] args)
		{
			this.DoOnUninstall(version, mode, args);
		}

		protected virtual void DoOnUninstall(Version version, SetupMode mode, params KeyValuePair<string, string>[] args)
		{
		}

		public virtual bool IsOnUninstallDefined
		{
			get
			{
				return true;
			}
		}

		public void OnLicensed(Version version, SetupMode mode, params KeyValuePair<string, string>[] args)
		{
			this.DoOnLicensed(version, mode, args);
		}

		protected virtual void DoOnLicensed(Version version, SetupMode mode, params KeyValuePair<string, string>[] args)
		{
		}

		public virtual bool IsOnLicensedDefined
		{
			get
			{
				return false;
			}
		}

		public IProductProvider ProductProvider { get; }
	}
}
