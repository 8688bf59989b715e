using System;

namespace Net.Tortevik.DorneDex.Defs.Model.Ext
{
	/// <summary>
	/// Builds the model's event-log entry type from its stored number.
	/// </summary>
	public static class WinEventLogEntryTypeExt
	{
		/// <summary>
		/// A number that names no entry type gives Unknown.
		/// </summary>
		public static WinEventLogEntryType CreateWinEventLogEntryType(this byte value)
		{
			return Enum.IsDefined(typeof(WinEventLogEntryType), (int)value) ? (WinEventLogEntryType)value : WinEventLogEntryType.Unknown;
		}
	}
}
