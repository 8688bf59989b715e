namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption.Enum
{
	/// <summary>How a MySQL dump writes the rows: not at all (structure only), or as INSERT, UPDATE or REPLACE statements.</summary>
	public enum SqlType
	{
		Without,
		Insert,
		Update,
		Replace
	}
}
