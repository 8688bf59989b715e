using System;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.OneDrive;
using Net.Tortevik.Client.OneDrive.Business.Auth;
using Net.Tortevik.DorneDex.Destination.Core;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Business
{
	/// <summary>
	/// Connection to the personal OneDrive through the Live Connect API: opening it makes the
	/// client (its token from <see cref="GraphTokenSource"/>), reads the drive's root folder and
	/// sets the file handler's current folder to the job's folder, created when missing.
	/// </summary>
	public class OneDriveConnection : ConnectionBase
	{
		private readonly object _syncRoot = new object();
		private ITokenInfo _token;

		public OneDriveConnection(IDestination destination)
			: base(destination)
		{
		}

		public OneDriveClient Client { get; private set; }

		public OneDriveFolderInfo RootFolderInfo { get; private set; }

		protected override void DoOpenConnection(bool rootFolderForEmptyPath = true)
		{
			var log = Log;
			log.Debug("{0}. Begin.", nameof(DoOpenConnection));
			try
			{
				var destination = Destination;
				lock (_syncRoot)
				{
					Client = new OneDriveClient(new OneDriveAuthenticator(GetToken));
					RootFolderInfo = OneDriveHelper.GetRootFolder(Client);
				}

				var fileHandler = destination.FileHandler;
				fileHandler.CurrentFolder = null;
				var path = destination.JobDestinationInfo?.Path;
				fileHandler.CurrentFolder = string.IsNullOrWhiteSpace(path?.Trim('/', '\\'))
					? RootFolderInfo
					: fileHandler.GetFolderByPath(path) ?? fileHandler.CreateFolderByPath(path);
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(DoOpenConnection));
				throw;
			}
			log.Debug("{0}. Return.", nameof(DoOpenConnection));
		}

		/// <summary>
		/// The token of the connection's requests: the one taken last, until the service refuses it
		/// (renew), then a renewed one.
		/// </summary>
		private ITokenInfo GetToken(bool renew)
		{
			lock (_syncRoot)
			{
				if (renew || _token == null)
				{
					_token = GraphTokenSource.GetToken(Destination.Configuration, renew);
				}
				return _token;
			}
		}

		protected override void DoCloseConnection(bool dispose)
		{
			lock (_syncRoot)
			{
				_token = null;
				Client = null;
				RootFolderInfo = null;
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
