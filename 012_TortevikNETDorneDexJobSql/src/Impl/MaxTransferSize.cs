/*
 * Byte-coded transfer sizes; zero is Default, the value any unset field holds.
 */
namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	public enum MaxTransferSize : byte
	{
		Default = 0,
		Kb64 = 1,
		Kb128 = 2,
		Kb256 = 3,
		Kb512 = 4,
		Mb1 = 5,
		Mb2 = 6,
		Mb4 = 7
	}
}
