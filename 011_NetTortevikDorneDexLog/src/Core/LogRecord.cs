using System;
using System.Collections.Generic;
using System.Linq;

namespace Net.Tortevik.DorneDex.Log.Core
{
	public class LogRecord : ILogRecord
	{
		public LogRecord(DateTime timeStamp, Severity severity, string actionType, IEnumerable<ILogParameter> parameters, string backupLogKey, bool isForced, bool isDynamic = false)
		{
			TimeStamp = timeStamp;
			Severity = severity;
			ActionType = actionType;
			// Copies the sequence into an array once, so later changes to the source do not reach
			// the record; a null source stays null.
			Parameters = parameters?.ToArray();
			BackupLogKey = backupLogKey;
			IsForced = isForced;
			IsDynamic = isDynamic;
		}

		/// <summary>
		/// Stamps the record with the current UTC time at construction, not at the moment it is
		/// logged.
		/// </summary>
		public LogRecord(Severity severity, string actionType, IEnumerable<ILogParameter> parameters, string backupLogKey, bool isForced, bool isDynamic = false) : this(DateTime.UtcNow, severity, actionType, parameters, backupLogKey, isForced, isDynamic)
		{
		}

		/// <summary>
		/// Gets the time stamp.
		/// </summary>
		/// <value>The time stamp.</value>
		public DateTime TimeStamp { get; private set; }

		/// <summary>
		/// Gets the severity.
		/// </summary>
		/// <value>The severity.</value>
		public Severity Severity { get; private set; }

		/// <summary>
		/// Gets the type of the action.
		/// </summary>
		/// <value>The type of the action.</value>
		public string ActionType { get; private set; }

		/// <summary>
		/// Gets the parameters.
		/// </summary>
		/// <value>The parameters.</value>
		public ILogParameter[] Parameters { get; private set; }
		public string BackupLogKey { get; private set; }
		public bool IsForced { get; private set; }
		/// <summary>
		/// Get-only, so it can be set only in the constructor.
		/// </summary>
		public bool IsDynamic { get; }
	}
}
