using System;
using System.Collections.Generic;

namespace Tortevik.NET.DorneDex.Job.Sql.Business
{
	/// <summary>
	/// Properties of one database as SQL Server's DATABASEPROPERTYEX gives them (e.g. STATUS),
	/// by name without regard to case.
	/// </summary>
	public class DatabaseProperties
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		internal void Set(string name, object value)
		{
			_values[name] = value is DBNull ? null : value;
		}

		/// <summary>The value, or null when it was not read or SQL Server gave none.</summary>
		public object Get(string name)
		{
			return _values.TryGetValue(name, out var value) ? value : null;
		}
	}
}
