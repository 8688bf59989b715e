using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>The connection test of a Box destination: all of it comes from TestBase.</summary>
	public class BoxTest : TestBase
	{
		public BoxTest(IDestination destination)
			: base(destination)
		{
		}
	}
}
