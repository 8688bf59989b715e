using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OneDrive.Business;
using Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Graph;
using Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Live;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl
{
	/// <summary>
	/// The personal OneDrive. A token of Live Connect (the default service type) is used with the
	/// Live Connect API; a token of Microsoft Graph with Graph.
	/// </summary>
	public class OneDriveDestination : DestinationBase
	{
		public OneDriveDestination(IConfiguration configuration)
			: base(configuration)
		{
		}

		public override string Name => Strings.Wc_OneDriveServiceName;

		private bool UsesGraph => (Configuration.AccessInfo as OneDriveAccessInfo)?.UsesGraph ?? true;

		protected override IConnection DoCreateConnection()
		{
			return UsesGraph ? (IConnection)new OneDriveGraphConnection(this) : new OneDriveConnection(this);
		}

		protected override IFileHandler DoCreateFileHandler()
		{
			return UsesGraph ? (IFileHandler)new OneDriveGraphFileHandler(this, OneDriveEditionType.OneDrive) : new OneDriveFileHandler(this);
		}

		protected override ITest DoCreateTest()
		{
			return new OneDriveTest(this);
		}
	}
}
