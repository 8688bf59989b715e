using System.Xml.Serialization;
using Tortevik.NET.DorneDex.Job.Sql.Business;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// The connection settings of a local SQL Server (root element DatabaseConnectionInfo of the
	/// stored credentials XML): the server (empty: every server found on this machine), and
	/// either Windows authentication or a SQL login.
	/// </summary>
	public class DatabaseConnectionInfo
	{
		private int? _timeout;

		[XmlAttribute("Server")]
		public string Server { get; set; }

		[XmlAttribute("IntegratedSecurity")]
		public bool IntegratedSecurity { get; set; }

		[XmlAttribute("UserName")]
		public string UserName { get; set; }

		[XmlAttribute("Password")]
		public string Password { get; set; }

		/// <summary>Seconds; an unset timeout reads as ConnectionDefs.LocalSqlShortTimeout.</summary>
		[XmlAttribute("Timeout")]
		public int Timeout
		{
			get { return _timeout ?? ConnectionDefs.LocalSqlShortTimeout; }
			set { _timeout = value; }
		}
	}
}
