/*
 * Contract describing how a product runs on the machine: its application identity, Windows service
 * names and file, helper process names, logging and installer settings.
 */
using System;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public interface IEnvironmentInfo
	{
		IProductProvider ProductProvider { get; }

		ApplicationType ApplicationType { get; }

		string AppName { get; }

		Guid AppGuid { get; }

		string NtServiceName { get; }

		string NtServiceDisplayedName { get; }

		string NtServiceFileName { get; }

		string NtServiceDescription { get; }

		bool IsKeepLogLocal { get; }

		bool IsServiceLocal { get; }

		string JobProcessName { get; }

		string AgentConfigurationProcessName { get; }

		string MainApplicationFileName { get; }

		string EventLogSource { get; }

		/// <summary>
		/// Name of the mutex the product's installer holds while it runs.
		/// </summary>
		string AppInstallerMutexName { get; }

		/// <summary>
		/// A method rather than a property, so an implementation may compute the path on each call.
		/// </summary>
		string GetSettingsPath();
	}
}
