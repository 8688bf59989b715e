using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Graph;
using Net.Tortevik.DorneDex.Destination.OneDrive4Business.Business;
using Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.Live;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl
{
	/// <summary>
	/// OneDrive for Business. A token of the older sign-in (the Live service type) is used with the
	/// site's drive API at the end point; a token of Microsoft Graph with Graph.
	/// </summary>
	public class OneDrive4BusinessDestination : DestinationBase
	{
		public OneDrive4BusinessDestination(IConfiguration configuration)
			: base(configuration)
		{
		}

		public override string Name => Strings.Wc_OneDrive4BusinessServiceName;

		private bool UsesGraph => (Configuration.AccessInfo as OneDrive4BusinessAccessInfo)?.UsesGraph ?? true;

		protected override IConnection DoCreateConnection()
		{
			return UsesGraph ? (IConnection)new OneDriveGraphConnection(this) : new OneDrive4BusinessConnection(this);
		}

		protected override IFileHandler DoCreateFileHandler()
		{
			return UsesGraph ? (IFileHandler)new OneDriveGraphFileHandler(this, OneDriveEditionType.Business) : new OneDrive4BusinessFileHandler(this);
		}

		protected override ITest DoCreateTest()
		{
			return new OneDrive4BusinessTest(this);
		}
	}
}
