using DorneDex.Data.Common.Meta;

namespace DorneDex.Job.PostgreSql.Business
{
	/// <summary>pg_dump's output format (--format=p|c|t).</summary>
	public enum PgDumpFileFormat : byte
	{
		/// <summary>
		/// The StringValue is the letter given to pg_dump's --format option.
		/// </summary>
		[StringValue("p")]
		Plain = 0,

		[StringValue("c")]
		Custom = 1,

		[StringValue("t")]
		Tar = 2
	}
}
