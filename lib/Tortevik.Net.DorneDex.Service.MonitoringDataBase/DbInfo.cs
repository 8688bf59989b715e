using System;

namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase
{
	/// <summary>
	/// A database of a SQL Server as sys.databases lists it (its id and name): one row of the
	/// monitoring queries of MonitoringDataBaseHandler and MonitoringDataBaseSourceHandler.
	/// </summary>
	internal class DbInfo
	{
		public Int32 DbId { get; set; }

		public String DbName { get; set; }
	}
}
