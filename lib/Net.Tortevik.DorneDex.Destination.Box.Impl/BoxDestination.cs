using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>The Box destination: builds its connection, file handler and test.</summary>
	public class BoxDestination : DestinationBase
	{
		public BoxDestination(IConfiguration configuration)
			: base(configuration)
		{
		}

		public override string Name => Strings.Wc_BoxServiceName;

		/// <summary>
		/// Folders are the only feature this destination declares.
		/// </summary>
		public override DestinationFeatureEnum Features => DestinationFeatureEnum.FolderSupported;

		/// <summary>
		/// DestinationBase calls each of these factories at most once, on first use.
		/// </summary>
		protected override IConnection DoCreateConnection() => new BoxConnection(this);

		protected override IFileHandler DoCreateFileHandler() => new BoxFileHandler(this);

		protected override ITest DoCreateTest() => new BoxTest(this);
	}
}
