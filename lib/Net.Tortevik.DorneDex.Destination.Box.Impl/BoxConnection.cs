using Net.Tortevik.Client.Box;
using Net.Tortevik.Client.Box.Business.Auth;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>
	/// The connection to the Box account: a client authorized with the destination's token, and on
	/// opening the job's folder (made when missing) as the current folder.
	/// </summary>
	public class BoxConnection : ConnectionBase
	{
		private readonly object _syncRoot = new object();
		private volatile BoxClient _client;

		public BoxConnection(IDestination destination)
			: base(destination)
		{
		}

		internal BoxClient Client
		{
			get
			{
				if (_client == null)
				{
					lock (_syncRoot)
					{
						if (_client == null)
							_client = CreateClient((BoxConfiguration)Destination.Configuration);
					}
				}
				return _client;
			}
		}

		protected override void DoOpenConnection(bool rootFolderForEmptyPath = true)
		{
			var path = Destination.JobDestinationInfo?.Path;
			var handler = (BoxFileHandler)Destination.FileHandler;
			Log.Debug("{0}. Path: \"{1}\".", nameof(DoOpenConnection), path);
			handler.CurrentFolder = string.IsNullOrWhiteSpace(path)
				? BoxFolderInfo.Root
				: handler.GetFolderByPath(path) ?? handler.CreateFolderByPath(path);
		}

		protected override void DoCloseConnection(bool dispose)
		{
			if (dispose)
				_client = null;
		}

		/// <summary>
		/// A client whose token is the stored one while SingleToken is not set and Box takes it, else the one the
		/// service hands out (<see cref="CommonTokenSource"/>), which is reset and asked again when
		/// Box refuses it.
		/// </summary>
		internal static BoxClient CreateClient(BoxConfiguration configuration)
		{
			return new BoxClient(new BoxAuthenticator(GetToken), BoxClient.DefaultApiUrl);

			ITokenShortInfo GetToken(bool resetToken)
			{
				var accessInfo = configuration.AccessInfo as BoxAccessInfo;
				var stored = accessInfo?.TokenInfo;
				if (!resetToken && !string.IsNullOrEmpty(stored?.AccessToken) && accessInfo.SingleToken != true)
					return stored;
				if (resetToken)
					CommonTokenSource.ResetToken(configuration);
				return CommonTokenSource.GetToken(configuration);
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
