/*
 * Read-only view of one log entry, the type every ILogger log method returns; Parameters holds its
 * named values.
 */
using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
	public interface ILogRecord
    {
		DateTime TimeStamp { get; }
		Severity Severity { get; }
		string ActionType { get; }
        ILogParameter[] Parameters { get; }
        string BackupLogKey { get; }
        bool IsForced { get; }
        bool IsDynamic { get; }
    }
}
