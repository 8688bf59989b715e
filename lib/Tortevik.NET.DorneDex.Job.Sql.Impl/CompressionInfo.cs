namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// A SQL job's archive settings (the service converts the desktop apps' compression settings
	/// into it): those of every job.
	/// </summary>
	public class CompressionInfo : global::Net.Tortevik.DorneDex.Job.Business.Common.Job.CompressionInfo
	{
	}
}
