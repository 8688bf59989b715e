// Stand-in for Rebex.Licensing (the paid Rebex libraries' licence key): Rebex is not served. The
// programs set the key at start; the Rebex stand-ins hand on to served packages, which need no key,
// so this only keeps what was set. It checks nothing and grants nothing.
namespace Rebex
{
	public static class Licensing
	{
		/// <summary>The key the program set, or null.</summary>
		public static string Key { get; set; }
	}
}
