using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.YandexDisk;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>
	/// The connection to the disk: a client authorized with the destination's token, and on opening
	/// the job's folder (made when missing) as the current folder.
	/// </summary>
	public class YDConnection : ConnectionBase
	{
		private readonly object _syncRoot = new object();
		private volatile YandexDiskClient _client;

		public YDConnection(IDestination destination)
			: base(destination)
		{
		}

		internal YandexDiskClient Client
		{
			get
			{
				if (_client == null)
				{
					lock (_syncRoot)
					{
						if (_client == null)
							_client = CreateClient((YDConfiguration)Destination.Configuration);
					}
				}
				return _client;
			}
		}

		protected override void DoOpenConnection(bool rootFolderForEmptyPath = true)
		{
			var path = Destination.JobDestinationInfo?.Path;
			var handler = (YDFileHandler)Destination.FileHandler;
			Log.Debug("{0}. Path: \"{1}\".", nameof(DoOpenConnection), path);
			handler.CurrentFolder = string.IsNullOrWhiteSpace(path)
				? new YDFolderInfo(string.Empty)
				: handler.GetFolderByPath(path) ?? handler.CreateFolderByPath(path);
		}

		protected override void DoCloseConnection(bool dispose)
		{
			if (dispose)
				_client = null;
		}

		/// <summary>
		/// A client whose token is the stored one while SingleToken is not set and the disk takes it;
		/// else the one the service hands out (<see cref="CommonTokenSource"/>), reset first when the
		/// last one was refused.
		/// </summary>
		internal static YandexDiskClient CreateClient(YDConfiguration configuration)
		{
			return new YandexDiskClient(GetToken);

			ITokenShortInfo GetToken(bool resetToken)
			{
				var accessInfo = configuration.AccessInfo as YDAccessInfo;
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
