using System;

namespace Net.Tortevik.DorneDex.Log.Trace
{
	/// <summary>
	/// The columns of a run's header record (JobBackupHeaderRecord) that a query is to read, when
	/// the caller needs only some of them.
	/// </summary>
	[Flags]
	public enum GlobalJobBackupHeaderRecordColumns
	{
		/// <summary>The local id of the run's job (JobBackupHeaderRecord.LocalId).</summary>
		LocalId = 1
	}
}
