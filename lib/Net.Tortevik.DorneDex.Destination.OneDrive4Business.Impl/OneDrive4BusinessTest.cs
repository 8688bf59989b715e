using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl
{
	/// <summary>The destination's connection test: the common checks of TestBase.</summary>
	public class OneDrive4BusinessTest : TestBase
	{
		public OneDrive4BusinessTest(IDestination destination)
			: base(destination)
		{
		}
	}
}
