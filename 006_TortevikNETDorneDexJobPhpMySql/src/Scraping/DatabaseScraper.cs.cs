using System.Web;
using HtmlAgilityPack;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
	/// <summary>
	/// Database schema representation.
	/// Loaded using PHPMyAdmin.
	/// </summary>
	public class MySqlDatabase
	{
		/// <summary>
		/// Database schema name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Database schema statistics.
		/// </summary>
		public MySQLDatabaseStatistics Statistics { get; internal set; }

		/// <summary>
		/// Creates database schema reference.
		/// </summary>
		/// <param name="name">Database schema name.</param>
		public MySqlDatabase(string name)
		{
			// The name is stored as given, with no null or empty check, so a null name makes
			// ToString return null.
			Name = name;
		}

		/// <summary>
		/// Returns schema name.
		/// </summary>
		public override string ToString()
		{
			// The text form is the bare name, so lists and logs show the schema exactly as named.
			return Name;
		}
	}
}
