/*
 * Supplies shared defaults for a product's runtime environment, such as the service display name,
 * helper process names, installer mutex name and settings folder. A subclass fixes the application
 * type, name, GUID, service name, main file and event-log source. A product can override the
 * virtual defaults, but the service file name and description are the same for all products.
 */
using System;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public abstract class EnvironmentInfoBase : IEnvironmentInfo
	{
		public IProductProvider ProductProvider { get; }

		public abstract ApplicationType ApplicationType { get; }

		public abstract string AppName { get; }

		public abstract Guid AppGuid { get; }

		public abstract string NtServiceName { get; }

		public virtual string NtServiceDisplayedName
		{
			get
			{
				// With AppName X this gives "X (SQL Server backup)".
				return this.AppName + " (SQL Server backup)";
			}
		}

		public string NtServiceFileName
		{
			get
			{
				return "DorneDex.Service.exe";
			}
		}

		public string NtServiceDescription
		{
			get
			{
				return "Backups, monitors and restores SQL Server databases";
			}
		}

		public virtual bool IsKeepLogLocal
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsServiceLocal
		{
			get
			{
				return false;
			}
		}

		public virtual string JobProcessName
		{
			get
			{
				return "DorneDex.Job.Cli";
			}
		}

		public virtual string AgentConfigurationProcessName
		{
			get
			{
				return "DorneDex.ClientConfig";
			}
		}

		public abstract string MainApplicationFileName { get; }

		public abstract string EventLogSource { get; }

		/// <summary>
		/// The installer's mutex: "Global\" and the application's name and "Installer".
		/// </summary>
		public virtual string AppInstallerMutexName
		{
			get
			{
				// The Global\ prefix puts the mutex in the machine-wide kernel namespace, so
				// installers running in different Windows sessions share the same name.
				return "Global\\" + AppName + "Installer";
			}
		}

		protected EnvironmentInfoBase(IProductProvider productProvider)
		{
			this.ProductProvider = productProvider;
		}

		public string GetSettingsPath()
		{
			// Creates a new CommonApplicationData on each call from the producer and product names
			// in ProductInfo and returns its ApplicationFolderPath.
			return new CommonApplicationData(this.ProductProvider.ProductInfo.ProducerName, this.ProductProvider.ProductInfo.ProductName, true).ApplicationFolderPath;
		}
	}
}
