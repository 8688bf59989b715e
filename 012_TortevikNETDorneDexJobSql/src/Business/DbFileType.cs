/*
 * Kinds of SQL Server database files; FullText is explicitly numbered 4.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Business
{
	internal enum DbFileType : byte
	{
		Data,
		Log,
		FileStream,
		FullText = 4
	}
}
