namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase
{
	/// <summary>
	/// The size (MB) and used space (MB) of a database's data or log files, summed by file type
	/// (sys.database_files.type): one row of the monitoring queries of MonitoringDataBaseHandler and
	/// MonitoringDataBaseSourceHandler.
	/// </summary>
	internal class DatabaseFileInfo
	{
		public const byte FILE_TYPE_DATA = 0;

		public const byte FILE_TYPE_LOG = 1;

		public decimal TotalSize { get; set; }

		public decimal UsedSize { get; set; }

		public byte FileType { get; set; }
	}
}
