namespace Net.Tortevik.PRINORA.Defs.Def
{
	/// <summary>
	/// Which application runs the jobs, as the job trace service tells the job (IJobTrace
	/// GetApplicationType): the Windows service, the agent of the web service (whose jobs are known
	/// by their global ids) or SQLBackupAndFTP. Sent as one byte; do not renumber.
	/// </summary>
	public enum ApplicationType : byte
	{
		Windows = 0,

		Agent = 1,

		SqlBackupAndFtp = 2,

		/// <summary>DorneDex Plus: its jobs also keep a metadata index on each destination (017 DestinationHandler).</summary>
		DorneDexPlus = 3
	}
}
