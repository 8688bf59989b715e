using System;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.OneDrive4Business.Business;
using Net.Tortevik.Client.OneDrive4Business.Business.Auth;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OneDrive.Business;
using Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl;
using NLog;

namespace Net.Tortevik.DorneDex.Destination.OneDrive4Business.Business
{
	/// <summary>
	/// Connection to a OneDrive for Business site's drive API: the client goes to the
	/// configuration's end point with tokens from <see cref="GraphTokenSource"/>; opening reads the
	/// drive's root and sets the file handler's current folder to the job's folder, created when
	/// missing.
	/// </summary>
	public class OneDrive4BusinessConnection : ConnectionBase
	{
		private readonly object _syncRoot = new object();
		private ITokenInfo _token;

		public OneDrive4BusinessConnection(IDestination destination)
			: base(destination)
		{
		}

		public OneDrive4BusinessClient Client { get; private set; }

		public OneDrive4BusinessFolderInfo RootFolderInfo { get; private set; }

		protected override void DoOpenConnection(bool rootFolderForEmptyPath = true)
		{
			var log = Log;
			log.Debug("{0}. Begin.", nameof(DoOpenConnection));
			try
			{
				var destination = Destination;
				var endPoint = (destination.Configuration as OneDrive4BusinessConfiguration)?.EndPoint;
				lock (_syncRoot)
				{
					Client = new OneDrive4BusinessClient(new DriveAuthenticator(GetToken), endPoint);
					RootFolderInfo = OneDrive4BusinessHelper.GetRootFolder(Client);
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
