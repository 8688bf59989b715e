namespace Net.Tortevik.PRINORA.Defs.Lic
{
	/// <summary>
	/// Backup types as the licence feature table names them (LicExtension.ToLic maps the job's
	/// backup type letters F, D, L, I onto these).
	/// </summary>
	public enum ObjectBackupType : byte
	{
		Unknown = 0,
		Full = 1,
		Differentional = 2,
		TLog = 3,
		Incremental = 4
	}
}
