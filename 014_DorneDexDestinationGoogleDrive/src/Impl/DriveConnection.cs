/*
 * Opens a Google Drive destination. It resolves the root folder, then finds or creates the job's
 * target folder and makes it the file handler's current folder. Each connection creates its
 * DriveClient lazily and caches it, and only a disposing close drops it. CreateDriveClient is
 * static and is also called by the configuration info and the presenter. It wires a token callback
 * that picks between the stored token and the shared OAuth2 token source, and resets that source
 * on any 401 reply.
 */
using System;
using System.Net;
using NLog;
using Net.Tortevik.Client.GoogleDrive.Business;
using Net.Tortevik.Client.GoogleDrive.Business.Auth;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.GoogleDrive.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;
using DorneDex.Destination.GoogleDrive.Business;

namespace DorneDex.Destination.GoogleDrive.Impl
{
    /// <summary>
    /// Represents connection with Goole Drive
    /// </summary>
    public class DriveConnection : ConnectionBase
    {
        /// <summary>
        /// Volatile so that the double-checked lock in Client sees a fully published instance.
        /// </summary>
        private volatile DriveClient _client;

        /// <summary>
        /// Root folder info
        /// </summary>
        private DriveFolderInfo _rootFolderInfo;

        private readonly object _syncRoot;

        public DriveConnection(IDestination destination)
            : base(destination)
        {
            // Guards lazy creation of the client in Client.
            _syncRoot = new object();
        }

        #region Overrides of ConnectionBase

        /// <summary>
        /// Открывает соединение с назначением и переходит в заданную папку или создает ее и переходит
        /// </summary>
        /// <param name="rootFolderForEmptyPath">Если true, при пустой заданной папке остаемся в корневой папке</param>
        protected override void DoOpenConnection(bool rootFolderForEmptyPath = true)
        {
            const string methodName = nameof(DoOpenConnection);

            var log = Log;
            log.Debug("{0}. Begin.", methodName);

            // The first access creates and caches the client.
            var client = Client;

            // Сохраняем текущую папку
            var rootFolder = DriveHelper.GetDriveRootFolder(client) ?? throw new InvalidOperationException(Strings.Dst_RootFolderNullError);

            // A missing JobDestinationInfo or a null path both become empty, which leads to the
            // root folder.
            var destinationPath = Destination.JobDestinationInfo?.Path ?? string.Empty;

            // Only for the "PRINORA" product: a stored token whose Version is below 3 logs a reconnect
            // warning, and opening continues.
            if (Destination.JobContext?.ProductInfo.ProductShortName == "PRINORA")
            {
                var driveAccessInfo = Destination.Configuration.AccessInfo as DriveAccessInfo;
                if (driveAccessInfo != null && driveAccessInfo.TokenInfo.Version < 3)
                {
                    Destination.Logger.LogWarning("Dst_GoogleDriveReconnectWarning");
                }
            }

            // Если путь не задан - остаемся в корневой папке
            if (string.IsNullOrEmpty(destinationPath))
            {
                Destination.FileHandler.CurrentFolder = rootFolder;
            }
            else
            {
                // The path is resolved relative to the root folder found above.
                var folder = DriveFileHandler.GetFolderInfo(client, rootFolder, destinationPath);
                if (folder == null)
                {
                    // A path that is an absolute URI and does not resolve is reported as not found
                    // instead of being created as folders.
                    if (Uri.IsWellFormedUriString(destinationPath, UriKind.Absolute))
                    {
                        throw new DestinationException(ExceptionInfo.GetEmpty(), string.Format(Strings.Ws_FolderNotFound, destinationPath), false);
                    }

                    // Создаем папку
                    folder = DriveHelper.CreateDriveFolder(client, rootFolder, destinationPath.Split(DriveFileHandler.PathSeparators, StringSplitOptions.RemoveEmptyEntries), true);
                }

                // Holds either the existing folder or the one just created from the path segments.
                Destination.FileHandler.CurrentFolder = folder;
            }

            log.Debug("{0}. Return.", methodName);
        }

        /// <summary>
        /// Закрывает соединение с назначением
        /// </summary>
        /// <param name="dispose">Признак полного закрытия соединения</param>
        protected override void DoCloseConnection(bool dispose)
        {
            const string methodName = nameof(DoCloseConnection);

            var log = Log;

            log.Debug("{0}. Begin. Dispose: \"{1}\".", methodName, dispose);

            // A non-disposing close keeps the client and the root folder, so reopening reuses
            // them.
            if (dispose)
            {
                _client = null;
                _rootFolderInfo = null;
            }

            log.Debug("{0}. Return.", methodName);
        }
        #endregion Overrides of ConnectionBase

        #region Client management

        internal DriveClient Client
        {
            get
            {
                if (_client == null)
                {
                    lock (_syncRoot)
                    {
                        if (_client == null)
                        {
                            _client = CreateDriveClient(Destination.Configuration as DriveConfiguration);
                        }
                    }
                }

                return _client;
            }
        }

        /// <summary>
        /// Each call builds an independent client with its own error handler. Both the handler and
        /// the token callback capture the given configuration.
        /// </summary>
        internal static DriveClient CreateDriveClient(DriveConfiguration configuration)
        {
            var result = new DriveClient(new ServiceAuthenticator(GetTokenInfo,
                    x => new OAuth2HeaderAuthenticator(x)));

            result.RequestError += (sender, args) =>
            {
                // Only 401 replies reset the shared token for this configuration. Other errors
                // leave it untouched.
                if (args.Error.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Reset token
                    Net.Tortevik.DorneDex.Destination.OAuth2.CommonTokenSource.ResetToken(configuration);
                }
            };

            return result;

            // Passed to ServiceAuthenticator as the token callback; resetToken is whatever the
            // authenticator supplies.
            ITokenShortInfo GetTokenInfo(bool resetToken)
            {
                const string methodName = nameof(GetTokenInfo);

                var log = Log;

                log.Debug("{0}. Getting Google Drive token.", methodName);

                ITokenShortInfo tokenInfo;

                var daci = configuration.AccessInfo as DriveAccessInfo;
                var ti = daci.TokenInfo;

                // First, try TokenInfo property of the configuration
                if (!string.IsNullOrEmpty(ti?.AccessToken))
                {
                    // The stored token is used when it has an access token and SingleToken is null
                    // or false, and resetToken is ignored on that path. Example: AccessToken "abc"
                    // with SingleToken null returns the stored token.
                    if (!daci.SingleToken.HasValue || !daci.SingleToken.Value)
                    {
                        log.Debug("{0}. Getting connection from destination access information.", methodName);
                        tokenInfo = ti;
                    }
                    else
                    {
                        log.Debug("{0}. Getting connection from Web service.", methodName);

                        // On the token-source paths, a requested reset happens before GetToken, so
                        // the next fetch follows the reset.
                        if (resetToken)
                        {
                            Net.Tortevik.DorneDex.Destination.OAuth2.CommonTokenSource.ResetToken(configuration);
                        }

                        tokenInfo = Net.Tortevik.DorneDex.Destination.OAuth2.CommonTokenSource.GetToken(configuration);
                    }
                }
                else
                {
                    log.Debug("{0}. Getting connection from Web service.", methodName);

                    if (resetToken)
                    {
                        Net.Tortevik.DorneDex.Destination.OAuth2.CommonTokenSource.ResetToken(configuration);
                    }

                    tokenInfo = Net.Tortevik.DorneDex.Destination.OAuth2.CommonTokenSource.GetToken(configuration);
                }

                return tokenInfo;
            }
        }
        #endregion Client management

        /// <summary>
        /// Cached after the first lookup. If no client is cached yet, it uses a freshly built
        /// client that is not stored in _client.
        /// </summary>
        internal DriveFolderInfo RootFolderInfo => _rootFolderInfo ?? (_rootFolderInfo = DriveHelper.GetDriveRootFolder(_client ?? CreateDriveClient(Destination.Configuration as DriveConfiguration)));

        /// <summary>
        /// Resolved through GetCurrentClassLogger on each access.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
