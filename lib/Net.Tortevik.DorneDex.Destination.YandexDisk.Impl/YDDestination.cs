using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>The Yandex Disk destination: builds its connection, file handler and test.</summary>
	public class YDDestination : DestinationBase
	{
		public YDDestination(IConfiguration configuration)
			: base(configuration)
		{
		}

		public override string Name => Strings.Wc_YandexDiskServiceName;

		/// <summary>
		/// Folders are the only feature declared.
		/// </summary>
		public override DestinationFeatureEnum Features => DestinationFeatureEnum.FolderSupported;

		/// <summary>
		/// Each call makes a new connection, file handler or test for this destination.
		/// </summary>
		protected override IConnection DoCreateConnection() => new YDConnection(this);

		protected override IFileHandler DoCreateFileHandler() => new YDFileHandler(this);

		protected override ITest DoCreateTest() => new YDTest(this);
	}
}
