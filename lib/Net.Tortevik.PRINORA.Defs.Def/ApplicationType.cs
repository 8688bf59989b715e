namespace Net.Tortevik.PRINORA.Defs.Def
{
	/// <summary>
	/// Which application runs the jobs, as the job trace service tells the job (IJobTrace
	/// GetApplicationType): the Windows service, the agent of the web service (whose jobs are known
	/// by their global ids), SQLBackupAndFTP, or this product's agent (the local net pipe service);
	/// ServiceApp and Prinora name the service application and the web service when their release
	/// stage is asked for. Sent as one byte; do not renumber.
	/// </summary>
	public enum ApplicationType : byte
	{
		Windows = 0,

		Agent = 1,

		SqlBackupAndFtp = 2,

		DorneDexAgent = 3,

		ServiceApp = 4,

		Prinora = 5,

		/// <summary>DorneDex Plus: its jobs also keep a metadata index on each destination (017 DestinationHandler).</summary>
		DorneDexPlus = 6
	}
}
