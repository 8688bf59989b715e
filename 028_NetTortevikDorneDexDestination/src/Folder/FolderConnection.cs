/*
 * Opens and closes a folder destination: it maps a UNC share through NetworkDrive2, then resolves
 * the configured path to the file handler's current folder. A process-wide dictionary, keyed by
 * the upper-cased share name, counts the open connections that use each share. It also keeps the
 * user name and password hash of the first connection, so a later connection with other
 * credentials is refused while a matching one shares the mapping. Opening adds to the count before
 * mapping and takes it back if mapping fails. Closing lowers the count and unmaps only when it
 * reaches zero. Mapping retries some errors for about 30 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

using NLog;

using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Folder.Network;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Messages;

namespace Net.Tortevik.DorneDex.Destination.Folder
{
	/// <summary>
	/// Destination Folder Connection
	/// </summary>
	public class FolderConnection : ConnectionBase
	{
		#region Public Interface ConnectionBase

		/// <summary>
		/// Gets whether to keep connection during the whole Job or not.
		/// </summary>
		/// <remarks>The 'true' value means that the implementation supports long connection and guarantees stable connection.
		/// The 'false' value means that the implementation doesn't support long connection or may lose a connection.</remarks>
		public override bool IsLongConnectionSupported
		{
			get
			{
				// Always true, so callers may keep this connection open for a whole job.
				return true;
			}

		}

		#endregion

		#region Protected Interface ConnectionBase

		/// <summary>
		/// Opens the Folder Connection
		/// </summary>
		/// <param name="rootFolderForEmptyPath"></param>
		protected override void DoOpenConnection(bool rootFolderForEmptyPath = true)
		{
			// The cast uses as, so a configuration of another type gives null here.
			FolderConfiguration config = Destination.Configuration as FolderConfiguration;

			Log.Debug("{0}. Begin. Path: \"{1}\"; Environment.UserName: \"{2}\"; Environment.UserDomainName: \"{3}\"; Environment.UserInteractive: \"{4}\".",
				"DoOpenConnection", config.Path, Environment.UserName, Environment.UserDomainName, Environment.UserInteractive);

			// A null or empty path is rejected with detail code 100 before any share is touched.
			if(string.IsNullOrEmpty(config.Path))
			{
				throw new DestinationException(
					MessageResource.CreateDestinationExceptionInfo(Destination.Configuration.DestinationTypeId, (int)MessageId.JobDestinationError, 100),
					Strings.Dst_FolderPathIsEmptyError);
			}

			// For a local path this access info is only logged; its credentials are used only in
			// the UNC branch below.
			FolderAccessInfo folderAccessInfo = config.AccessInfo as FolderAccessInfo;
			Log.Debug("{0}. AccessInfo: \"{1}\".", "DoOpenConnection", folderAccessInfo);

			IFileHandler handler = Destination.FileHandler;

			// Only UNC paths are mapped; a local path goes straight to resolving the folder and
			// leaves _networkDrive null, so closing does not change any count.
			if(NetworkDrive2.IsPathUnc(config.Path))
			{
				string userName;
				string userPassword;

				// A user name in the access info wins. If it is blank, the job context's
				// credentials are used when present, otherwise the access info's own values. For
				// example, a blank UserName with job credentials gives FullUserName() and that
				// password.
				if(string.IsNullOrEmpty(folderAccessInfo.UserName))
				{
					UserCredentials jobUserCredentials = Destination.JobContext?.UserCredentials;
					if(jobUserCredentials == null)
					{
						Log.Debug("{0}. UserCredentials of the attached JobContext is null. Get credentials from access info.", "DoOpenConnection");
						userName = folderAccessInfo.UserName;
						userPassword = folderAccessInfo.Password;
					}
					else
					{
						Log.Debug("{0}. Get credentials from job context.", "DoOpenConnection");
						userName = jobUserCredentials.FullUserName();
						userPassword = jobUserCredentials.Password;
					}
				}
				else
				{
					Log.Debug("{0}. Get credentials from access info.", "DoOpenConnection");
					userName = folderAccessInfo.UserName;
					userPassword = folderAccessInfo.Password;
				}

				string shareName = NetworkDrive2.GetShareName(config.Path);
				// This count only sets the first Force value and the log line; it is read again
				// under the share lock.
				int connectionCount = GetConnectionCount(shareName);

				Log.Debug("{0}. Connecting to the network shared folder... ShareName: \"{1}\"; UserName: \"{2}\"; PasswordHash: \"{3}\"; ConnectionCount: \"{4}\".",
					"DoOpenConnection", shareName, userName,  string.IsNullOrEmpty(userPassword) ? 0 : userPassword.GetHashCode(), connectionCount);

				// Force starts true only when no connection in this process is counted for this
				// share.
				_networkDrive = new NetworkDrive2()
				{
					Force = connectionCount == 0,
					LocalDrive = string.Empty,
					SaveCredentials = true,
					ShareName = shareName,
					Persistent = false,
					PromptForCredentials = false
				};

				Stopwatch sw = Stopwatch.StartNew();
				// Errors that arrive after 30 seconds from the first attempt end the retries; with
				// one-second pauses that allows roughly 30 tries.
				TimeSpan timeout = TimeSpan.FromSeconds(30);
				bool forceRetry = false;

				try
				{
					while(true)
					{
						try
						{
							Log.Debug("{0}. Mapping drive... NetworkDrive: \"{1}\".", "DoOpenConnection", _networkDrive);
							// Locks on an interned string built from the type and the upper-cased
							// share name. Interning makes equal strings one object, so every
							// FolderConnection in the process that maps or closes the same share,
							// in any letter case, waits here. Different shares proceed in
							// parallel.
							lock(string.Intern(string.Format("{0}:{1}", typeof(FolderConnection), shareName.ToUpper(Thread.CurrentThread.CurrentUICulture))))
							{
								// Outside a forced retry, Force is worked out again under the
								// lock, because other connections may have registered or released
								// the share since the earlier read. After an error 86 retry, Force
								// stays true.
								if(!forceRetry)
									_networkDrive.Force = GetConnectionCount(shareName) == 0;
								// IncConnection throws InvalidOperationException if the share is
								// already registered with another user or password hash. That is
								// not a Win32Exception, so it skips the retries and reaches the
								// outer catch.
								IncConnection(shareName, userName, userPassword);
								try
								{
									_networkDrive.MapDrive(userName, userPassword);
								}
								catch
								{
									// A failed mapping gives its count back, so the count follows
									// successful mappings; each retry adds to the count again.
									DecConnection(shareName);
									throw;
								}
							}
							break;
						}
						catch(Win32Exception ex)
						{
							if(sw.Elapsed <= timeout)
							{
								switch(ex.NativeErrorCode)
								{
									// Errors 53 and 54 are retried with the same settings after a
									// one-second pause.
									case 53: //NetworkPathNotFoundException
									case 54: //NetworkBusyException
										{
											TimeSpan pause = TimeSpan.FromSeconds(1);
											
											Log.Debug(ex, "{0}. Failed to connect to the network shared folder. Trying again... ErrorCode: \"{1}\"; NativeErrorCode: \"{2}\"; Pause: \"{3}\".",
												"DoOpenConnection", ex.ErrorCode, ex.NativeErrorCode, pause);

											Thread.Sleep(pause);
											break;
										}
									// Error 86 is retried once with Force turned on, and only if
									// Force was off. forceRetry keeps the lock block from turning
									// it off again. A second 86 with Force on falls to the default
									// case.
									case 86 when !_networkDrive.Force: //InvalidPasswordException
										{
											_networkDrive.Force = true;
											forceRetry = true;

											TimeSpan pause = TimeSpan.FromSeconds(1);
											
											Log.Debug(ex, "{0}. Failed to connect to the network shared folder. Trying again with force... ErrorCode: \"{1}\"; NativeErrorCode: \"{2}\"; Pause: \"{3}\".",
												"DoOpenConnection", ex.ErrorCode, ex.NativeErrorCode, pause);

											Thread.Sleep(pause);
											break;
										}
									// Any other code fails at once with detail 103.
									default:
										{
											Log.Error(ex, "{0}. Failed to connect to the network shared folder.ErrorCode: \"{1}\"; NativeErrorCode: \"{2}\".",
												"DoOpenConnection", ex.ErrorCode, ex.NativeErrorCode);
											throw new DestinationException(
												MessageResource.CreateDestinationExceptionInfo(Destination.Configuration.DestinationTypeId, (int)MessageId.JobDestinationError, 103),
												string.Format(Strings.Dst_ConnectionOpenError1, config.Name),
												ex);
										}
								}
							}
							else
							{
								Log.Error(ex, "{0}. Failed to connect to the network shared folder. Time elapsed.ErrorCode: \"{1}\"; NativeErrorCode: \"{2}\".",
									"DoOpenConnection", ex.ErrorCode, ex.NativeErrorCode);
								// Once the window has passed, any Win32Exception fails with detail
								// 104.
								throw new DestinationException(
									MessageResource.CreateDestinationExceptionInfo(Destination.Configuration.DestinationTypeId, (int)MessageId.JobDestinationError, 104),
									string.Format(Strings.Dst_ConnectionOpenError1, config.Name),
									ex);
							}
						}
					}
				}
				catch(Exception ex)
				{
					// This also catches the DestinationExceptions thrown in the loop, so they are
					// wrapped again as inner exceptions under detail 102. The last argument is
					// false only for UnauthorizedAccessException.
					Log.Error(ex, "{0}. Failed to connect to the folder destination.", "DoOpenConnection");
					throw new DestinationException(
						MessageResource.CreateDestinationExceptionInfo(Destination.Configuration.DestinationTypeId, (int)MessageId.JobDestinationError, 102),
						string.Format(Strings.Dst_ConnectionOpenError1, config.Name),
						ex,
						!(ex is UnauthorizedAccessException));
				}
				finally
				{
					sw.Stop();
				}
			}

			try
			{
				// Uses the folder at the path if it exists and otherwise creates it; this runs for
				// both local and UNC paths.
				handler.CurrentFolder = handler.GetFolderByPath(config.Path) ?? handler.CreateFolderByPath(config.Path);
			}
			catch(Exception ex)
			{
				Log.Error(ex, "{0}. Failed to assign path to the folder destination.", "DoOpenConnection");

				// After a successful mapping, this gives back this connection's count and unmaps
				// the share if no other connection holds it. Unmap errors are only logged, so the
				// folder error is the one thrown. Clearing the field stops a later close from
				// lowering the count again.
				if(_networkDrive != null)
				{
					try
					{
						int count = DecConnection(_networkDrive.ShareName);
						if(count <= 0)
						{
							Log.Debug("{0}. Unmapping the network shared folder... ShareName: \"{1}\"; ConnectionCount: \"{2}\".", "DoOpenConnection", _networkDrive.ShareName, count);
							_networkDrive.UnMapDrive();
						}
						else
							Log.Debug("{0}. ConnectionCount: \"{1}\".", "DoOpenConnection", count);
					}
					catch(Exception unmapEx)
					{
						Log.Error(unmapEx, "{0}. Failed to unmap the network shared folder", "DoOpenConnection");
					}
					_networkDrive = null;
				}
				throw new DestinationException(
					MessageResource.CreateDestinationExceptionInfo(Destination.Configuration.DestinationTypeId, (int)MessageId.JobDestinationError, 103),
					Strings.Dst_FolderConnectionOpenError,
					ex,
					!(ex is UnauthorizedAccessException));
			}

			Log.Debug("{0}. Return.", "DoOpenConnection");
		}

		/// <summary>
		/// Closes the Folder Connection
		/// </summary>
		/// <param name="dispose"></param>
		protected override void DoCloseConnection(bool dispose)
		{
			// The config may be null here, which is why the log uses ?. on it.
			FolderConfiguration config = Destination.Configuration as FolderConfiguration;

			Log.Debug("{0}. Begin. Path: \"{1}\"; Dispose: \"{2}\".", "DoCloseConnection", config?.Path, dispose);

			if(_networkDrive != null)
			{
				// The same per-share lock as opening, so a close cannot run between another
				// connection's count check and its mapping.
				lock(string.Intern(string.Format("{0}:{1}", typeof(FolderConnection), _networkDrive.ShareName.ToUpper(Thread.CurrentThread.CurrentUICulture))))
				{
					int count = DecConnection(_networkDrive.ShareName);
					Log.Debug("{0}. Disconnecting from the network shared folder: \"{1}\"; ConnectionCount: \"{2}\".", "DoCloseConnection", _networkDrive.ShareName, count);
					// Unmaps only for the last counted connection. For example, two jobs on one
					// share: the first close sees 1 and skips, the second sees 0 and unmaps. An
					// unregistered share also gives 0 and is unmapped.
					if(count <= 0)
					{
						try
						{
							Log.Debug("{0}. UnMapDrive. ShareName: \"{1}\".", "DoCloseConnection", _networkDrive.ShareName);
							_networkDrive.UnMapDrive();
							// The drive is dropped once its count is given back, so closing
							// again does not lower the count once more.
							_networkDrive = null;
						}
						catch(Exception ex)
						{
							Log.Error(ex, "{0}. Failed to disconnect from the network shared folder.", "DoCloseConnection");
							// The field is cleared before rethrowing, so a later close or the
							// finalizer does not lower the count again.
							_networkDrive = null;
							throw;
						}
					}
					else
						Log.Debug("{0}. Skip UnMapDrive procedure. ShareName: \"{1}\".", "DoCloseConnection", _networkDrive.ShareName);
					_networkDrive = null;
				}
			}
			else
				Log.Trace("{0}. The folder is local.", "DoCloseConnection");

			// The current folder is cleared for both local and network paths.
			Destination.FileHandler.CurrentFolder = null;
			Log.Debug("{0}. Return.", "DoCloseConnection");
		}

		#endregion

		#region Private

		/// <summary>
		/// Assigned only when the configured path is UNC; cleared by closing or by a failed folder
		/// assignment.
		/// </summary>
		private NetworkDrive2 _networkDrive;

		/// <summary>
		/// Shared by all instances in the process and keyed by the share name upper-cased in the
		/// current UI culture.
		/// </summary>
		private static readonly ConcurrentDictionary<string,FolderConnectionInfo> _connections;
		/// <summary>
		/// Guards the read-modify-write of counts in IncConnection and DecConnection.
		/// </summary>
		private static readonly object _syncRoot;

		private static Logger Log
		{
			get
			{
				// The logger is looked up again on each access.
				return LogManager.GetCurrentClassLogger();
			}
		}

		static FolderConnection()
		{
			_syncRoot = new object();
			_connections = new ConcurrentDictionary<string, FolderConnectionInfo>();
		}

		/// <summary>
		/// Initializes a new instance of the FolderConnection class
		/// </summary>
		/// <param name="destination"></param>
		public FolderConnection(IDestination destination) : base(destination)
		{
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~FolderConnection()
		{
			try
			{
				// Errors are caught here because an unhandled exception on the finalizer thread
				// ends the process.
				DoCloseConnection(true);
			}
			catch(Exception ex)
			{
				Log.Error(ex, "{0}. Failed to close the connection.", "~FolderConnection");
			}
		}

		/// <summary>
		/// One record per mapped share; its count is changed only under _syncRoot.
		/// </summary>
		internal class FolderConnectionInfo
		{
			public FolderConnectionInfo(string shareName, string userName, int passwordHash, int connectionCount)
			{
				ShareName = shareName;
				UserName = userName;
				PasswordHash = passwordHash;
				ConnectionCount = connectionCount;
			}

			public string ShareName { get; set; }
			public int ConnectionCount { get; set; }
			public string UserName { get; set; }
			public int PasswordHash { get; set; }

			/// <summary>
			/// Shows the password hash, never the password.
			/// </summary>
			public override string ToString()
			{
				return string.Format
				(
					"{0}:\"{1}\"; {2}:\"{3}\"; ",
					nameof(ShareName), ShareName,
					nameof(ConnectionCount), ConnectionCount
				) + string.Format
				(
					"{0}:\"{1}\"; {2}:\"{3}\"",
					nameof(UserName), UserName,
					nameof(PasswordHash), PasswordHash
				);
			}
		}

		private static FolderConnectionInfo IncConnection(string shareName, string userName, string password)
		{
			// A null password hashes to 0. String hashes are compared only within this process.
			int passwordHash = password == null ? 0 : password.GetHashCode();

			Log.Debug("{0}. Begin. ShareName: \"{1}\"; UserName: \"{2}\"; PasswordHash: \"{3}\".",
				"IncConnection", shareName, userName, passwordHash);
			
			FolderConnectionInfo info;
			// An empty share name registers nothing and returns null.
			if(!string.IsNullOrEmpty(shareName))
			{
				string upperShareName = shareName.ToUpper(Thread.CurrentThread.CurrentUICulture);

				lock(_syncRoot)
				{
					if(_connections.TryGetValue(upperShareName, out info))
					{
						// Null and empty user names count as equal. If a share was opened by one
						// user and another user or password is asked for, this throws and the
						// count stays unchanged.
						if((info.UserName ?? string.Empty) != (userName ?? string.Empty) || info.PasswordHash != passwordHash)
							throw new InvalidOperationException(string.Format(Strings.Dst_NetworkFolderAlreadyConnectedError5,
								shareName, userName, passwordHash, info.UserName, info.PasswordHash));
						// Matching credentials add one; otherwise the first registration stores
						// count 1 under the upper-cased name.
						info.ConnectionCount += 1;
					}
					else if(!_connections.TryAdd(upperShareName, new FolderConnectionInfo(upperShareName, userName, passwordHash, 1)))
						throw new InvalidOperationException($"Can't register the network folder connection. Path: \"{shareName}\".");
				}
			}
			else
				info = null;
			
			Log.Debug("{0}. Return: \"{1}\".", "IncConnection", info);
			return info;
		}

		private static int DecConnection(string shareName)
		{
			Log.Debug("{0}. Begin. ShareName: \"{1}\".", "DecConnection", shareName);
			
			int connectionCount;
			if(!string.IsNullOrEmpty(shareName))
			{
				shareName = shareName.ToUpper(Thread.CurrentThread.CurrentUICulture);
				
				lock(_syncRoot)
				{
					if(_connections.TryGetValue(shareName, out FolderConnectionInfo info))
					{
						// At zero or below the entry is removed, so the next IncConnection starts
						// fresh and may use other credentials. An unknown share returns 0.
						info.ConnectionCount -= 1;
						connectionCount = info.ConnectionCount;
						if(connectionCount <= 0)
							_connections.TryRemove(shareName, out FolderConnectionInfo _);
					}
					else
						connectionCount = 0;
				}
			}
			else
				connectionCount = 0;

			Log.Debug("{0}. Return: \"{1}\".", "DecConnection", connectionCount);
			return connectionCount;
		}

		private static int GetConnectionCount(string shareName)
		{
			int count;
			if(!string.IsNullOrEmpty(shareName))
			{
				shareName = shareName.ToUpper(Thread.CurrentThread.CurrentUICulture);
				// Read without _syncRoot through the concurrent dictionary; gives 0 for an empty
				// or unknown share.
				count = _connections.TryGetValue(shareName, out FolderConnectionInfo info) ? info.ConnectionCount : 0;
			}
			else
				count = 0;
			return count;
		}

		internal static FolderConnectionInfo GetConnectionInfo(string shareName)
		{
			// Returns the stored record itself, or null when the share has no open connection.
			if(!_connections.TryGetValue(shareName.ToUpper(Thread.CurrentThread.CurrentUICulture), out FolderConnectionInfo connection))
				connection = null;
			return connection;
		}
		#endregion
	}
}
