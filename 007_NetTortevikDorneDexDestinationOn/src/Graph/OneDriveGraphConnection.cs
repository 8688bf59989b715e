/*
 * Builds and holds the Microsoft Graph client for a OneDrive destination. DoOpenConnection calls
 * InitializeGraphServiceClient under _syncRoot and stores the result, and DoCloseConnection
 * disposes the client's HTTP provider and clears it under the same lock. The client's
 * authentication delegate picks a bearer token for each request and stamps a product user-agent
 * string on it. The HTTP pipeline wraps a retry handler and may take an overall timeout from the
 * settings file. Opening also resets the file handler's current folder, either to the folder
 * created from the job path or to the root.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Graph;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using Net.Tortevik.DorneDex.Destination.OneDrive.Business;
using Net.Tortevik.DorneDex.Tools.Timeouts;
using Net.Tortevik.DorneDex.Tools.VersionUtils;
using NLog;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Graph
{
    public class OneDriveGraphConnection: ConnectionBase
    {
        private static string ApiEndPoint => Net.Tortevik.Client.OneDrive.OneDriveClient.GraphApiUrl;

        /// <summary>
        /// Volatile so that GraphServiceClient readers, who take no lock, see the latest
        /// assignment; writes happen only inside _syncRoot.
        /// </summary>
        private volatile GraphServiceClient _graphServiceClient;

        private readonly object _syncRoot;

        public OneDriveGraphConnection(IDestination destination)
            : base(destination)
        {
            _syncRoot = new object();
        }

        public GraphServiceClient GraphServiceClient => _graphServiceClient;

        protected override void DoOpenConnection(bool rootFolderForEmptyPath = true)
        {

            var log = Log;

            log.Debug("{0}. Begin.", nameof(DoOpenConnection));

            lock (_syncRoot)
            {
                _graphServiceClient = InitializeGraphServiceClient();
            }

            log.Debug("{0}. Return.", nameof(DoOpenConnection));
        }

        GraphServiceClient InitializeGraphServiceClient()
        {
            var log = Log;

            log.Debug("{0}. Begin.", nameof(InitializeGraphServiceClient));

            // The Graph client invokes this delegate for each outgoing request, so the token is
            // chosen again on every call rather than once at open time.
            var authProvider = new DelegateAuthenticationProvider(requestMessage => Task.Run(() =>
            {
                log.Debug("{0}.RequestToken. Begin.", nameof(InitializeGraphServiceClient));

                try
                {
                    var configuration = Destination.Configuration;

                    var tokenInfo = Destination.Configuration.AccessInfo as IGraphToken;

                    string token;

                    // The stored token is reused only when it is non-empty and SingleToken is not
                    // true; a null SingleToken counts as not true. For example, AccessToken "abc"
                    // with SingleToken true still fetches a new token.
                    if (!string.IsNullOrEmpty(tokenInfo.AccessToken) && (tokenInfo.SingleToken != true))
                    {
                        log.Debug("{0}.RequestToken. Use the local token.", nameof(InitializeGraphServiceClient));
                        token = tokenInfo.AccessToken;
                    }
                    else
                    {
                        log.Debug("{0}.RequestToken. Request a new token.", nameof(InitializeGraphServiceClient));

                        var newToken = CommonTokenSource.GetToken(configuration)?.AccessToken;
                        // A missing token becomes an exception, which the catch below logs and
                        // rethrows, so the request is not sent without an Authorization header.
                        if (newToken == null) throw new InvalidOperationException("Access token is null.");

                        token = newToken;
                    }

                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
                    // Cleared first so the product string replaces any user-agent values already
                    // on the request instead of being appended to them.
                    requestMessage.Headers.UserAgent.Clear();
                    requestMessage.Headers.UserAgent.ParseAdd(BuildUserAgentString());
                }
                catch (Exception ex)
                {
                    log.Error(ex, "{0}.RequestToken. Failed.", nameof(InitializeGraphServiceClient));
                    throw;
                }

                log.Debug("{0}.RequestToken. Return.", nameof(InitializeGraphServiceClient));
            }));

            var graphHttpProvider = new HttpProvider(new RetryHandler(new HttpClientHandler()), true);
            // A timeout setting that fails to load is only logged; the provider then keeps its
            // default timeout.
            try
            {
                var timeoutsHelper = new CustomTimeoutsHelper(ProductProvider.EnvironmentInfo.GetSettingsPath());

                var nodes = CustomTimeoutsHelper.CombineNodes(
                    new[] { "TimeoutConfiguration", "Destination", "MicrosoftGraph", "OverallTimeout" });

                // The configured value is read as whole seconds, so 300 gives a five-minute
                // overall timeout.
                if (timeoutsHelper.TryGet<int>(nodes, out var overallTimeout))
                {
                    graphHttpProvider.OverallTimeout = TimeSpan.FromSeconds(overallTimeout);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "{0}. Failed to set timeout.", nameof(InitializeGraphServiceClient));
            }

            var client = new GraphServiceClient(ApiEndPoint, authProvider, graphHttpProvider);

            try
            {
                var destination = Destination;

                // Cleared before resolving so that a failure below leaves no folder from an
                // earlier connection in place.
                destination.FileHandler.CurrentFolder = null;

                var currentPath = destination.JobDestinationInfo?.Path;

                log.Debug("{0}. CurrentPath: \"{1}\".", nameof(InitializeGraphServiceClient), currentPath);

                // The new client is passed in directly because it is not yet stored in
                // _graphServiceClient at this point.
                destination.FileHandler.CurrentFolder = !string.IsNullOrEmpty(currentPath) 
                    ? new OneDriveFolderInfo(OneDriveGraphHelper.CreateFolderByPath(client, OneDriveGraphFileHandler.FixPath(currentPath))) 
                    : destination.FileHandler.GetRootFolderInfo();
            }
            catch
            {
                // On failure the provider is disposed and the exception propagates, so
                // DoOpenConnection never assigns this client.
                graphHttpProvider.Dispose();

                throw;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(InitializeGraphServiceClient), client);

            return client;
        }

        public static string BuildUserAgentString()
        {
            var productInfo = ProductProvider.ProductInfo;

            // With producer "P", product "X" and version 2.1.0, this yields "ISV|P|X/2.1.0".
            return $"ISV|{productInfo.ProducerName}|{productInfo.ProductName}/{AppVersion}";
        }

        static Version AppVersion
        {
            get
            {
                try
                {
                    return VersionHelper.GetAppVersion(ProductProvider.EnvironmentInfo.MainApplicationFileName, false);
                }
                catch
                {
                    // Falls back to 1.0.0 when the version lookup throws, so building the user
                    // agent does not fail.
                    return new Version(1,0,0);
                }
            }
        }

        protected override void DoCloseConnection(bool dispose)
        {
            lock (_syncRoot)
            {
                _graphServiceClient.HttpProvider?.Dispose();
                // After close, GraphServiceClient returns null until the connection is opened
                // again.
                _graphServiceClient = null;
            }
        }

        static Logger Log => LogManager.GetCurrentClassLogger();

    }
}
