/*
 * Named SQL Server versions, with Default as the zero value.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting
{
	public enum SqlServerVersion : byte
	{
		Default,
		Version80,
		Version90,
		Version100,
		Version105,
		Version110,
		Version120,
		Version130,
		Version140,
		Version150,
		Version160
	}
}
