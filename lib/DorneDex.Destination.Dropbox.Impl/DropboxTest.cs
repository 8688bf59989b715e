using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.Dropbox.Impl
{
	/// <summary>The Dropbox destination's connection test: the common checks of <see cref="TestBase"/>.</summary>
	public class DropboxTest : TestBase
	{
		public DropboxTest(IDestination destination) : base(destination)
		{
		}
	}
}
