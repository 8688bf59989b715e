/*
 * Builds log records and publishes them through the OnLog event, and relays job and backup-object
 * lifecycle calls as events of their own. The logging overloads turn their arguments into
 * LogParameter objects and go through one of two private Log methods, which create a LogRecord and
 * pass it to the public Log(ILogRecord); that method drops records below Level or with no OnLog
 * subscriber. A counter moved by BeginForcedSection and EndForcedSection marks records and event
 * arguments as forced while it is above zero, so each Begin needs a matching End before records
 * stop being forced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Net.Tortevik.DorneDex.Log.Job;
using Net.Tortevik.DorneDex.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Net.Tortevik.DorneDex.Log.Core
{
	public class Logger : ILogger
	{
		#region Log

		/// <summary>
		/// Creates the log record.
		/// </summary>
		/// <param name="timeStamp">The time stamp.</param>
		/// <param name="severity">The severity.</param>
		/// <param name="actionType">Type of the action.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns></returns>
		public ILogRecord CreateLogRecord(DateTime timeStamp, Severity severity, string actionType, IEnumerable<ILogParameter> parameters, bool isForced, bool isDynamic = false)
		{
			// Only builds the record, and nothing is published until it is passed to Log. The
			// caller's isForced is used as given rather than the forced-section counter, and each
			// call draws a new random BackupLogKey.
			return new LogRecord(timeStamp, severity, actionType, parameters, StringTools.GenerateRandomString(), isForced, isDynamic);
		}

		public ILogRecord CreateLogRecord(Severity severity, string actionType, IEnumerable<ILogParameter> parameters, bool isForced, bool isDynamic = false)
		{
			// Same as above, but the timestamp comes from DateTime.UtcNow inside LogRecord's
			// constructor.
			return new LogRecord(severity, actionType, parameters, StringTools.GenerateRandomString(), isForced, isDynamic);
		}

		public ILogParameter CreateLogParameter(string name, string value, string additionalInfo = null)
		{
			return new LogParameter(name, value, additionalInfo);
		}

		/// <summary>
		/// Logs the specified record.
		/// </summary>
		/// <param name="record">The record.</param>
		/// <returns></returns>
		public ILogRecord Log(ILogRecord record)
		{
			// A record passes when its Severity's enum value is at least Level's. With no OnLog
			// subscriber nothing happens at all, not even the important-warning check below.
			if (record.Severity >= Level && OnLog != null)
			{
				// Matched on ActionType alone, and once set the flag stays true for the rest of
				// this logger's life.
				if (JobLogDefs.ImportantWarnings.Contains(record.ActionType))
				{
					_existImportantWarnings = true;
				}

				RaiseOnLog(record);
			}

			// The record is returned whether or not it was published, so a caller can keep it, for
			// example to hand to the LogInfo overload that reuses its BackupLogKey.
			return record;
		}

		public ILogRecord Log(Severity severity, string actionType)
		{
			// Null reaches LogRecord's constructor, whose null-conditional ToArray leaves
			// Parameters null rather than empty.
			return Log(severity, actionType, (IEnumerable<ILogParameter>)null);
		}

		public ILogRecord Log(Severity severity, string actionType, string key1, string val1)
		{
			// Each key/value pair becomes a LogParameter with no AdditionalInfo; the fixed-arity
			// overloads below follow the same pattern.
			return Log(severity, actionType, new LogParameter[] {
				new LogParameter(key1, val1)
			});
		}

		public ILogRecord Log(Severity severity, string actionType, string key1, string val1, string key2, string val2)
		{
			return Log(severity, actionType, new LogParameter[] {
				new LogParameter(key1, val1),
				new LogParameter(key2, val2)
			});
		}

		public ILogRecord Log(Severity severity, string actionType, string key1, string val1, string key2, string val2, string key3, string val3)
		{
			return Log(severity, actionType, new LogParameter[] {
				new LogParameter(key1, val1),
				new LogParameter(key2, val2),
				new LogParameter(key3, val3)
			});
		}

		public ILogRecord Log(Severity severity, string actionType,
			string key1, string val1,
			string key2, string val2,
			string key3, string val3,
			string key4, string val4)
		{
			return Log(severity, actionType, new LogParameter[] {
				new LogParameter(key1, val1),
				new LogParameter(key2, val2),
				new LogParameter(key3, val3),
				new LogParameter(key4, val4)
			});
		}

		public ILogRecord LogEx(Severity severity, string actionType, params string[] parameters)
		{
			// Arguments are read as alternating names and values: ("a","1","b","2") gives a=1 and
			// b=2, while three strings throw here before anything is logged. An explicit null
			// array fails on Length with NullReferenceException.
			if (parameters.Length %2 !=0 )
			{
				throw new InvalidOperationException("Number of parameters must be even");
			}
			List<ILogParameter> ps = new List<ILogParameter>();
			for (int i = 0; i < parameters.Length; i+=2)
			{
				ps.Add(new LogParameter(parameters[i], parameters[i + 1]));
			}
			return Log(severity, actionType, ps.ToArray());
		}

		public ILogRecord LogDebug(string actionType, ILogParameter[] parameters)
		{
			return Log(Severity.Debug, actionType, parameters);
		}

		public ILogRecord LogDebug(string actionType)
		{
			return LogDebug(actionType, (ILogParameter[])null);
		}

		public ILogRecord LogDebug(string actionType, string key1, string val1)
		{
			return Log(Severity.Debug, actionType, key1, val1);
		}

		public ILogRecord LogDebug(string actionType, string key1, string val1, string key2, string val2)
		{
			return Log(Severity.Debug, actionType, key1, val1, key2, val2);
		}

		public ILogRecord LogDebug(string actionType, string key1, string val1, string key2, string val2, string key3, string val3)
		{
			return Log(Severity.Debug, actionType, key1, val1, key2, val2, key3, val3);
		}

		public ILogRecord LogDebugEx(string actionType, params string[] parameters)
		{
			return LogEx(Severity.Debug, actionType, parameters);
		}

		public ILogRecord LogInfo(string actionType, ILogParameter[] parameters)
		{
			return Log(Severity.Info, actionType, parameters);
		}

		/// <summary>
		/// Repeats LogEx's pairing at Info level. Calls with exactly two, four, six or eight
		/// strings after actionType bind to the fixed key/value overloads instead, with the same
		/// result.
		/// </summary>
		public ILogRecord LogInfo(string actionType, params string[] parameters)
		{
			if (parameters.Length % 2 != 0)
			{
				throw new InvalidOperationException("Number of parameters must be even");
			}
			List<ILogParameter> ps = new List<ILogParameter>();
			for (int i = 0; i < parameters.Length; i += 2)
			{
				ps.Add(new LogParameter(parameters[i], parameters[i + 1]));
			}
			return Log(Severity.Info, actionType, ps.ToArray());
		}

		public ILogRecord LogInfo(ILogRecord logRecord, string actionType, params string[] parameters)
		{
			if (parameters.Length % 2 != 0)
			{
				throw new InvalidOperationException("Number of parameters must be even");
			}
			List<ILogParameter> ps = new List<ILogParameter>();
			for (int i = 0; i < parameters.Length; i += 2)
			{
				ps.Add(new LogParameter(parameters[i], parameters[i + 1]));
			}
			// Unlike the other overloads, this record shares logRecord's BackupLogKey, or gets a
			// fresh one when logRecord is null, and is flagged IsDynamic.
			return Log(logRecord, Severity.Info, actionType, ps.ToArray());
		}
		public ILogRecord LogInfo(string actionType)
		{
			// Goes through the params overload with an empty array, so Parameters ends up an empty
			// array, whereas the parameterless LogDebug, LogWarning and LogError leave it null.
			return LogInfo(actionType, new string[0]);
		}

		public ILogRecord LogInfo(string actionType, string key1, string val1)
		{
			return Log(Severity.Info, actionType, key1, val1);
		}

		public ILogRecord LogInfo(string actionType, string key1, string val1, string key2, string val2)
		{
			return Log(Severity.Info, actionType, key1, val1, key2, val2);
		}

		public ILogRecord LogInfo(string actionType, string key1, string val1, string key2, string val2, string key3, string val3)
		{
			return Log(Severity.Info, actionType, key1, val1, key2, val2, key3, val3);
		}

		public ILogRecord LogInfo(string actionType, string key1, string val1, string key2, string val2, string key3, string val3,
			string key4, string val4)
		{
			return Log(Severity.Info, actionType, key1, val1, key2, val2, key3, val3, key4, val4);
		}

		public ILogRecord LogInfoEx(string actionType, params string[] parameters)
		{
			return LogEx(Severity.Info, actionType, parameters);
		}

		public ILogRecord LogWarning(string actionType, ILogParameter[] parameters)
		{
			return Log(Severity.Warning, actionType, parameters);
		}

		public ILogRecord LogWarning(string actionType)
		{
			return LogWarning(actionType, (ILogParameter[])null);
		}

		public ILogRecord LogWarning(string actionType, string key1, string val1)
		{
			return Log(Severity.Warning, actionType, key1, val1);
		}

		public ILogRecord LogWarning(string actionType, string key1, string val1, string key2, string val2)
		{
			return Log(Severity.Warning, actionType, key1, val1, key2, val2);
		}

		public ILogRecord LogWarning(string actionType, string key1, string val1, string key2, string val2, string key3, string val3)
		{
			return Log(Severity.Warning, actionType, key1, val1, key2, val2, key3, val3);
		}

		public ILogRecord LogWarning(string actionType, string key1, string val1, string key2, string val2, string key3, string val3,
			string key4, string val4)
		{
			return Log(Severity.Warning, actionType, key1, val1, key2, val2, key3, val3, key4, val4);
		}

		public ILogRecord LogWarningEx(string actionType, params string[] parameters)
		{
			return LogEx(Severity.Warning, actionType, parameters);
		}

		public ILogRecord LogError(string actionType, ILogParameter[] parameters)
		{
			return Log(Severity.Error, actionType, parameters);
		}

		/// <summary>
		/// Parameter name under which the exception-taking LogError overloads store the exception,
		/// so consumers can pick it out among a record's parameters.
		/// </summary>
		public const string ExceptionParamName = "_exception";

		public ILogRecord LogError(Exception exception, string actionType, ILogParameter[] parameters)
		{
			// The exception entry holds the full exception text as Value and the stack trace as
			// AdditionalInfo. Union removes repeats by equality, and LogParameter does not
			// override it, so only a repeated instance collapses. A null parameters array makes
			// Union throw ArgumentNullException instead of logging.
			return Log(Severity.Error, actionType, parameters.Union(new [] { new LogParameter(ExceptionParamName, Serialize(exception), exception.StackTrace) }));
		}

		public ILogRecord LogError(string actionType)
		{
			return LogError(actionType, (ILogParameter[])null);
		}

		public ILogRecord LogError(Exception exception, string actionType)
		{
			return Log(Severity.Error, actionType, new[] { new LogParameter(ExceptionParamName, Serialize(exception), exception.StackTrace) });
		}

		public ILogRecord LogError(string actionType, string key1, string val1)
		{
			return Log(Severity.Error, actionType, key1, val1);
		}

		public ILogRecord LogError(Exception exception, string actionType, string key1, string val1)
		{
			// The exception entry goes after the caller's pairs, here and in the larger exception
			// overloads.
			return Log(Severity.Error, actionType, new ILogParameter[] { new LogParameter(key1, val1), new LogParameter(ExceptionParamName, Serialize(exception), exception.StackTrace) });
		}

		public ILogRecord LogError(string actionType, string key1, string val1, string key2, string val2)
		{
			return Log(Severity.Error, actionType, key1, val1, key2, val2);
		}

		public ILogRecord LogError(Exception exception, string actionType, string key1, string val1, string key2, string val2)
		{
			ILogParameter[] param = new ILogParameter[]
			{
				new LogParameter(key1, val1),
				new LogParameter(key2, val2),
				new LogParameter(ExceptionParamName, Serialize(exception), exception.StackTrace)
			};
			return Log(Severity.Error, actionType, param);
		}

		public ILogRecord LogError(string actionType, string key1, string val1, string key2, string val2, string key3, string val3)
		{
			return Log(Severity.Error, actionType, key1, val1, key2, val2, key3, val3);
		}

		public ILogRecord LogError(Exception exception, string actionType, string key1, string val1, string key2, string val2, string key3, string val3)
		{
			ILogParameter[] param = new ILogParameter[] {
				new LogParameter(key1, val1),
				new LogParameter(key2, val2),
				new LogParameter(key3, val3),
				new LogParameter(ExceptionParamName, Serialize(exception), exception.StackTrace)
			};
			return Log(Severity.Error, actionType, param);
		}

		public ILogRecord LogError(string actionType, string key1, string val1, string key2, string val2, string key3, string val3,
			string key4, string val4)
		{
			return Log(Severity.Error, actionType, key1, val1, key2, val2, key3, val3, key4, val4);
		}

		public ILogRecord LogError(Exception exception, string actionType, string key1, string val1, string key2, string val2, string key3, string val3,
			string key4, string val4)
		{
			ILogParameter[] param = new ILogParameter[] {
				new LogParameter(key1, val1),
				new LogParameter(key2, val2),
				new LogParameter(key3, val3),
				new LogParameter(key4, val4),
				new LogParameter(ExceptionParamName, Serialize(exception), exception.StackTrace)
			};
			return Log(Severity.Error, actionType, param);
		}

		public ILogRecord LogErrorEx(string actionType, params string[] parameters)
		{
			return LogEx(Severity.Error, actionType, parameters);
		}

		#endregion

		#region Job Events

		public event EventHandler<JobBeginEventArgs> OnJobBegin;

		/// <summary>
		/// Begins the job with the specified job begin record.
		/// </summary>
		/// <param name="jobBeginRecord">The job begin record.</param>
		public void BeginJob(IJobBeginRecord jobBeginRecord)
		{
			// Like the other job and backup-object methods, this only raises the event. Handlers
			// run synchronously on the caller's thread, and with no subscriber the call does
			// nothing.
			OnJobBegin?.Invoke(this, new JobBeginEventArgs(jobBeginRecord));
		}

		public event EventHandler<JobDeltaEventArgs> OnJobDelta;

		/// <summary>
		/// Deltas the job.
		/// </summary>
		/// <param name="jobDeltaRecord">The job delta record.</param>
		public void DeltaJob(IJobDeltaRecord jobDeltaRecord)
		{
			OnJobDelta?.Invoke(this, new JobDeltaEventArgs(jobDeltaRecord));
		}

		public event EventHandler<InitializeJobEventArgs> OnInitializeJob;

		/// <summary>
		/// Initializes the job with the specified run parameters.
		/// </summary>
		/// <param name="jobRunParameters">The job run parameters.</param>
		public void InitializeJob(IJobRunParameters jobRunParameters)
		{
			OnInitializeJob?.Invoke(this, new InitializeJobEventArgs(jobRunParameters));
		}

		public event EventHandler<CloseRequestEventArgs> OnCancelJob;

		/// <summary>
		/// Cancels the job.
		/// </summary>
		/// <param name="code">The code.</param>
		public void CancelJob(ProcessCloseCode code)
		{
			OnCancelJob?.Invoke(this, new CloseRequestEventArgs(code));
		}

		public event EventHandler<JobEndEventArgs> OnJobEnd;

		/// <summary>
		/// Ends the job.
		/// </summary>
		/// <param name="backupKey">Key of the backup.</param>
		/// <param name="jobEndRecord">The job end record.</param>
		public void EndJob(string backupKey, IJobEndRecord jobEndRecord)
		{
			OnJobEnd?.Invoke(this, new JobEndEventArgs(backupKey, jobEndRecord));
		}

		#endregion

		#region Backup Object Events

		public event EventHandler<BackupObjectEventArgs> OnBackupObject;

		public long? BackupObject(char backupType, IBackupObjectRecord backupObjectRecord)
		{
			var args = new BackupObjectEventArgs(backupType, backupObjectRecord);
			OnBackupObject?.Invoke(this, args);
			// Id is read only after every handler has returned, so a value a handler assigns
			// through args.BackupObjectRecord is what the caller receives.
			return args.BackupObjectRecord.Id;
		}

		public event EventHandler<BackupObjectFinishedEventArgs> OnBackupObjectFinished;

		public void BackupObjectFinished(char backupType, IBackupObjectResultRecord resultRecord)
		{
			OnBackupObjectFinished?.Invoke(this, new BackupObjectFinishedEventArgs(backupType, resultRecord));
		}

		#endregion

		#region private members

		private ILogRecord Log(Severity severity, string actionType, IEnumerable<ILogParameter> parameters)
		{
			// The forced state is taken from the counter when the record is created. RaiseOnLog
			// reads the counter again when publishing, so the two can differ if another thread
			// moves it in between.
			var record = new LogRecord(severity, actionType, parameters, StringTools.GenerateRandomString(), _forcedCount > 0, false);
			Log(record);
			return record;
		}

		private ILogRecord Log(ILogRecord logRecord, Severity severity, string actionType, IEnumerable<ILogParameter> parameters)
		{
			// Reusing the given record's BackupLogKey ties this record to it; IsDynamic is always
			// true on this path.
			var record = new LogRecord(severity, actionType, parameters, logRecord?.BackupLogKey ?? StringTools.GenerateRandomString(), _forcedCount > 0, true);
			Log(record);
			return record;
		}

		#endregion

		/// <summary>
		/// Until set, holds Severity's default (zero) value.
		/// </summary>
		public Severity Level { get; set; }

		public event EventHandler<LogRecordEventArgs> OnLog;

		/// <summary>
		/// Raises the log event.
		/// </summary>
		/// <param name="logRecord">The log record.</param>
		protected void RaiseOnLog(ILogRecord logRecord)
		{
			OnLog?.Invoke(this, new LogRecordEventArgs(logRecord, _forcedCount > 0));
		}

		/// <summary>
		/// A count rather than a flag lets sections nest: Begin, Begin, End leaves 1, and records
		/// stay forced. An End with no matching Begin drops it to -1, and the next Begin only
		/// brings it back to 0, still unforced.
		/// </summary>
		private int _forcedCount = 0;

		public void BeginForcedSection()
		{
			// Interlocked keeps concurrent Begin and End calls on different threads from losing
			// updates.
			Interlocked.Increment(ref _forcedCount);
		}

		public void EndForcedSection()
		{
			Interlocked.Decrement(ref _forcedCount);
		}

		/// <summary>
		/// Never cleared. ExistImportantWarnings reports whether any important warning has passed
		/// the filter in Log.
		/// </summary>
		private bool _existImportantWarnings = false;

		public bool ExistImportantWarnings => _existImportantWarnings;

		public static string Serialize(Exception exception, int limit = 8192)
		{
			// Logs the exception at debug level to NLog, then returns Exception.ToString, which
			// carries the type, message, inner exceptions and stack trace.
			NLog.Debug(exception, "{0}. Limit: \"{1}\"", nameof(Serialize), limit);
			return exception.ToString();
		}

		/// <summary>
		/// Resolved through LogManager on every access, and named after the calling class.
		/// </summary>
		private static global::NLog.Logger NLog => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Json.NET contract resolver that chooses which public instance properties of a type get
		/// serialized. It drops reflection-typed members and TargetSite and keeps each property
		/// name once.
		/// </summary>
		internal class MyContractResolver : DefaultContractResolver
		{
			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				// Properties come straight from reflection, and the name check below keeps the
				// first of any that share a name.
				var properties = type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty).Select(p => CreateProperty(p, memberSerialization));
				var list = new List<JsonProperty>();
				foreach (var jp in properties)
				{
					if (jp.PropertyType.FullName.StartsWith("System.Reflection"))
					{
						continue;
					}
					if (jp.PropertyName == "TargetSite")
					{
						continue;
					}
					if (list.All(x => x.PropertyName != jp.PropertyName))
					{
						// A property is kept if it has a member attribute, or if its type is
						// serializable, an enum, a primitive, a value type or an Exception
						// subclass. An int such as HResult passes as a primitive, while an
						// interface-typed property with no attribute passes none of these tests
						// and is dropped.
						if (jp.HasMemberAttribute || jp.PropertyType.IsSerializable || jp.PropertyType.IsEnum || jp.PropertyType.IsPrimitive || jp.PropertyType.IsValueType || jp.PropertyType.IsSubclassOf(typeof(Exception)) || jp.PropertyType.IsSubclassOf(typeof(string)))
						{
							// Marked readable and writable regardless of the property's own
							// accessors.
							jp.Writable = true;
							jp.Readable = true;
							list.Add(jp);
						}
					}
				}
				return list;
			}
		}
	}
}
