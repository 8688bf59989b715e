/*
 * Binds the base destination test behaviour to a given destination, adding nothing.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage.Impl
{
	public class StorageTest : TestBase
	{
		public StorageTest(IDestination destination) : base(destination)
		{ }
	}
}
