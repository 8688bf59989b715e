/*
 * Adds nothing to TestBase beyond passing the destination to its constructor.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.GoogleDrive.Impl
{
	public class DriveTest : TestBase
	{
		public DriveTest(IDestination destination) : base(destination) {}
	}
}
