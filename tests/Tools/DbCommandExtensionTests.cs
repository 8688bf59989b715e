using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Net.Tortevik.DorneDex.Tools.Data;
using Xunit;

namespace Tests.Tools
{
	public class DbCommandExtensionTests
	{
		/// <summary>
		/// The enum is long-based like the Kind column, so values map by number: 2 gives Diff.
		/// </summary>
		public enum Kind : long { None = 0, Full = 1, Diff = 2 }

		public class Row
		{
			public long Id { get; set; }
			public string Name { get; set; }
			public Kind? Kind { get; set; }
		}

		public class Narrow
		{
			public long Id { get; set; }
		}

		// A command whose reader reads a table in memory.
		private class TableCommand : DbCommand
		{
			private readonly DataTable _table;
			public TableCommand(DataTable table) { _table = table; }
			protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => _table.CreateDataReader();
			public override string CommandText { get; set; }
			public override int CommandTimeout { get; set; }
			public override CommandType CommandType { get; set; }
			public override bool DesignTimeVisible { get; set; }
			public override UpdateRowSource UpdatedRowSource { get; set; }
			protected override DbConnection DbConnection { get; set; }
			/// <summary>
			/// No queries here take parameters, so no collection is given.
			/// </summary>
			protected override DbParameterCollection DbParameterCollection => null;
			protected override DbTransaction DbTransaction { get; set; }
			public override void Cancel() { }
			public override int ExecuteNonQuery() => 0;
			public override object ExecuteScalar() => null;
			public override void Prepare() { }
			protected override DbParameter CreateDbParameter() => null;
		}

		private static DbCommand Query(params string[] columns)
		{
			var table = new DataTable();
			table.Columns.Add("Id", typeof(long));
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Kind", typeof(long));
			table.Rows.Add(1L, "a", 2L);
			table.Rows.Add(2L, DBNull.Value, DBNull.Value);
			// ToTable keeps only the named columns, in that order. Passing false keeps duplicate
			// rows, so both rows stay.
			return new TableCommand(new DataView(table).ToTable(false, columns));
		}

		[Fact]
		public void SqlQuery_MapsColumnsToPropertiesByName_EnumsFromTheirValue_NullToNull()
		{
			var rows = Query("Id", "Name", "Kind").SqlQuery<Row>().ToList();

			Assert.Equal(Kind.Diff, rows[0].Kind);
			Assert.Equal("a", rows[0].Name);
			// DBNull maps to null for both the nullable enum and the string.
			Assert.Null(rows[1].Kind);
			Assert.Null(rows[1].Name);
		}

		[Fact]
		public void SqlQuery_OfAValueType_ReadsTheOneColumn()
		{
			Assert.Equal(new Kind?[] { Kind.Diff, null }, Query("Kind").SqlQuery<Kind?>().ToArray());
			// The non-generic SqlQuery reads the single column as strings.
			Assert.Equal(new[] { "a", null }, Query("Name").SqlQuery().ToArray());
		}

		[Fact]
		public void SqlQuery_RefusesColumnsItCannotPlace()
		{
			// A value type takes exactly one column, so two columns throw.
			Assert.Throws<InvalidOperationException>(() => Query("Id", "Name").SqlQuery<long>().ToList());
			// A column with no matching property (Name on Narrow) throws rather than being
			// skipped.
			Assert.Throws<ArgumentException>(() => Query("Id", "Name").SqlQuery<Narrow>().ToList());
		}
	}
}
