/*
 * Restore options that carry a log shipping type, whose name is used as the status message and
 * which ToString prints as LogShippingType:"value". DisconnectAllApps is marked obsolete as an
 * error, so code that reads it fails to compile.
 */
using System;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Tortevik.SqlServerMeta.Restore;

namespace Net.Tortevik.DorneDex.Job.Business.Interface.Restore
{
	/// <summary>
	/// Restore options that depend on LogShipping.
	/// </summary>
	public class LogShippingRestoreOptions : IRestoreOptions
	{
		public LogShippingRestoreOptions(LogShippingType logShippingType, bool disconnectAllApp = true)
		{
			LogShippingType = logShippingType;
		}

		public LogShippingType LogShippingType { get; }

		[Obsolete("Always true", true)]
		public bool DisconnectAllApps { get; }

		public string StatusMessage => LogShippingType.GetName();

		public override string ToString()
		{
			return $"{nameof(LogShippingType)}:\"{LogShippingType}\"";
		}
	}
}
