/*
 * Folder destination test that adds no members and passes the destination straight to TestBase.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Folder
{
    public class FolderTest : TestBase
    {
        public FolderTest(IDestination destination) : base(destination)
        {
        }
    }
}
