/*
 * Binds a destination to TestBase and adds no behaviour of its own.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage2.Impl
{
    public class StorageTest : TestBase
    {
        public StorageTest(IDestination destination) : 
            base(destination)
        {
        }
    }
}
