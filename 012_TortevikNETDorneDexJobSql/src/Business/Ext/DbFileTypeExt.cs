/*
 * Maps a DbFileType to a file extension: Log gets .ldf, and every other type gets .mdf.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Business.Ext
{
	internal static class DbFileTypeExt
	{
		internal const string DataFileExtension = ".mdf";
		internal const string LogFileExtension = ".ldf";

		public static string GetFileExtension( this DbFileType dbFileType )
		{
			return dbFileType == DbFileType.Log ? LogFileExtension : DataFileExtension;
		}
	}
}
