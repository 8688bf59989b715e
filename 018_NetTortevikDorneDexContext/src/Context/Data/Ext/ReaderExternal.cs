/*
 * Extension overloads named GetV read a column by name or by ordinal and substitute a default for
 * database null. Each by-name overload resolves the ordinal on every call and delegates to its
 * ordinal twin, so the ordinal forms avoid repeated lookups in loops.
 */
using System.Data.Common;
namespace Net.Tortevik.DorneDex.Context.Context.Data.Ext
{
	public static class ReaderExternal
	{
		public static void GetV(this DbDataReader reader, string columnName, out string returnValue)
		{
			GetV(reader, reader.GetOrdinal(columnName), out returnValue);
		}

		public static void GetV(this DbDataReader reader, int ordinal, out string returnValue)
		{
			// A database null becomes string.Empty, so the out value is never null.
			returnValue = (reader.IsDBNull(ordinal) ? string.Empty : reader.GetString(ordinal));
		}

		public static bool GetV(this DbDataReader reader, string columnName, bool defaultValue)
		{
			return GetV(reader, reader.GetOrdinal(columnName), defaultValue);
		}

		public static bool GetV(this DbDataReader reader, int ordinal, bool defultValue)
		{
			if (!reader.IsDBNull(ordinal))
			{
				return reader.GetBoolean(ordinal);
			}
			return defultValue;
		}

		public static int GetV(this DbDataReader reader, string columnName, int defaultValue)
		{
			return GetV(reader, reader.GetOrdinal(columnName), defaultValue);
		}

		public static int GetV(this DbDataReader reader, int ordinal, int defultValue)
		{
			if (!reader.IsDBNull(ordinal))
			{
				return reader.GetInt32(ordinal);
			}
			return defultValue;
		}

		public static int? GetV(this DbDataReader reader, string columnName, int? defaultValue)
		{
			return GetV(reader, reader.GetOrdinal(columnName), defaultValue);
		}

		/// <summary>
		/// Non-null values are read as Int32. Passing null as the default keeps a database null as
		/// null.
		/// </summary>
		public static int? GetV(this DbDataReader reader, int ordinal, int? defultValue)
		{
			if (!reader.IsDBNull(ordinal))
			{
				return reader.GetInt32(ordinal);
			}
			return defultValue;
		}
	}
}
