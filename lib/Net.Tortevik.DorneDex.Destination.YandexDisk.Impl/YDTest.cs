using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>The connection test of a Yandex Disk destination: all of it comes from TestBase.</summary>
	public class YDTest : TestBase
	{
		public YDTest(IDestination destination)
			: base(destination)
		{
		}
	}
}
