/*
 * Static holder for one compile-time integer constant named TokenVersion.
 */
namespace Net.Tortevik.DorneDex.Defs.Destinations
{
	public static class GoogleDriveDestinationDefs
	{
		public const int TokenVersion = 3;
	}
}
