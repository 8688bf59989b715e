/*
 * Event arguments pairing a log record with a forced flag, which Logger sets from its
 * forced-section count.
 */
using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
	public class LogRecordEventArgs : EventArgs
	{
		public LogRecordEventArgs(ILogRecord record, bool isForced)
		{
			Record = record;
			IsForced = isForced;
		}

		public ILogRecord Record { get; private set; }
		public bool IsForced { get; private set; }
	}
}
