using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl
{
	/// <summary>The destination's connection test: the common checks of TestBase.</summary>
	public class OneDriveTest : TestBase
	{
		public OneDriveTest(IDestination destination)
			: base(destination)
		{
		}
	}
}
