namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Compression
{
	/// <summary>How hard a job compresses its backups, as the job page sees it (Max: with 7-Zip).</summary>
	public enum CompressionMethod
	{
		None,
		Normal,
		Max
	}
}
