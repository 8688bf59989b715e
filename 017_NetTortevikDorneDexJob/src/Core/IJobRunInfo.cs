using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Core {
	/// <summary>
	/// Данные запуска задания
	/// </summary>
	public interface IJobRunInfo {
		/// <summary>
		/// Режим запуска задания: обычный, для тестирования или планового тестирования
		/// </summary>
		RunMode RunMode { get; }

		/// <summary>
		/// Текущий статус задания
		/// </summary>
		JobRunStatus RunStatus { get; set; }

		/// <summary>
		/// Id резервной копии локальной. Не имеет значения, если некорректно создание локальной резервной копии.
		/// </summary>
		long? LocalBackupId { get; set; }

		/// <summary>
		/// Тип резервной копии
		/// </summary>
		IDbBackupType BackupType { get; set; }

		/// <summary>
		/// Журнал задания
		/// </summary>
		ILogger Logger { get; }

        /// <summary>
        /// true if logs need to be sent after job complete
        /// </summary>
        bool IsSendLogs { get; }

        /// <summary>
        /// true if the web log needs to be sent after job complete
        /// </summary>
        bool IsSendWebLog { get; set; }

		/// <summary>
		/// Null when the run has no message.
		/// </summary>
		long? MessageId { get; }

		/// <summary>
		/// Cancels the run with a reason; ProcessCloseCode then returns that reason and OnCancelled
		/// is raised.
		/// </summary>
		void Cancel( ProcessCloseCode code );

		/// <summary>
		/// Null while the run has not been cancelled.
		/// </summary>
		ProcessCloseCode? ProcessCloseCode { get;  }

		event System.EventHandler<System.EventArgs> OnCancelled;

		/// <summary>
		/// A set of the specified database names.
		/// </summary>
		System.Collections.Generic.IEnumerable<string> SpecifiedDatabases { get; }

		/// <summary>
		/// True if only the specified database names are to be backed up.
		/// </summary>
		bool SpecifiedDatabasesOnly { get; }

		/// <summary>
		/// Temp folder for this run.
		/// </summary>
		string TempFolder { get; set; }

	    string PrinoraKey { get; }
    }
}
