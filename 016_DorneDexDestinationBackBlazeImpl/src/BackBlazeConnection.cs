/*
 * Manages the connection to a B2 account for one destination. Opening the connection forces the
 * client to be built, which also makes sure the configured bucket exists, and then points the file
 * handler at the job's folder. The client is created once under a lock and cached until the
 * connection is closed. Closing only drops the reference, so the next open builds a new client and
 * checks the bucket again.
 */
using System;
using NLog;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.Client.BackBlaze;
using Net.Tortevik.Client.BackBlaze.Business;
using Net.Tortevik.Client.BackBlaze.Business.Defs;
using Net.Tortevik.Client.BackBlaze.Business.Interaction;
using Net.Tortevik.Client.BackBlaze.Business.Model;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeConnection : ConnectionBase
    {
        private readonly object _syncRoot;
        private BackBlazeClient _client;
        public BackBlazeConnection(BackBlazeDestination destination)
            : base(destination)
        {
            _syncRoot = new object();
        }

        protected override void DoCloseConnection(bool dispose)
        {
            Logger logger = Log;
            logger.Debug("{0}. Dispose: \"{1}\"", nameof(DoCloseConnection), dispose);

            _client = null;

            logger.Debug("{0}. Return", nameof(DoCloseConnection));
        }

        protected override void DoOpenConnection(bool rootFolderForEmptyPath = true)
        {
            Logger logger = Log;
            logger.Debug(nameof(DoOpenConnection));

            try
            {
                // Reading the property here builds the client and creates the bucket if needed
                // before any folder lookup; the local value itself is not used.
                var client = BackBlazeClient;

                var destinationInfo = Destination.JobDestinationInfo as BackBlazeJobDestinationInfo;
                var fileHandler = Destination.FileHandler as BackBlazeFileHandler;
                var path = destinationInfo?.Path;
                // An empty or whitespace path maps to the root folder. Otherwise an existing
                // folder is used, or else one is created, and if creation yields null the root
                // folder is the fallback.
                if (string.IsNullOrWhiteSpace(path))
                {
                    fileHandler.CurrentFolder = BackBlazeFolderInfo.GetRootFolderInfo();
                }
                else
                {
                    fileHandler.CurrentFolder = fileHandler.GetFolderByPath(path) ?? fileHandler.CreateFolderByPath(path) ?? BackBlazeFolderInfo.GetRootFolderInfo();
                }
            }
            catch (Exception e)
            {
                // Failures are logged and then rethrown, so the caller still sees the original
                // exception.
                logger.Error(e, nameof(DoOpenConnection));
                throw;
            }

            logger.Debug("{0}. Return", nameof(DoOpenConnection));
        }

        internal BackBlazeClient BackBlazeClient
        {
            get
            {
                // Double-checked lazy creation: the second check inside the lock stops a thread
                // that was waiting from building a second client.
                if (_client != null) return _client;
                lock (_syncRoot)
                {
                    if (_client != null) return _client;
                    var logger = Log;
                    logger.Debug("{0}. Initializing BackBlaze client", nameof(BackBlazeClient));

                    var destination = Destination;
                    var configuration = destination.Configuration as BackBlazeConfiguration;
                    var accessInfo = configuration.AccessInfo as BackBlazeAccessInfo;

                    if (logger.IsTraceEnabled)
                    {
                        logger.Debug("{0}. Creating BackBlaze client... AccountId: \"{1}\"; BucketName: \"{2}\"; Path: \"{3}\"",
                           nameof(BackBlazeClient), accessInfo.AccountId, configuration.BucketName, Destination.JobDestinationInfo?.Path);
                    }

                    var client = new BackBlazeClient(accessInfo.AccountId, accessInfo.ApplicationKey);

                    logger.Debug("{0}. Getting the bucket info... Bucket: \"{1}\"", nameof(BackBlazeClient), configuration.BucketName);
                    var queryBucket = B2BucketId.ByName(configuration.BucketName);
                    // A bucket not found by name is created as all-private before the client is
                    // cached. If that throws, _client stays null and the next access retries.
                    if(client.GetBucketInfo(queryBucket)==null)
                    {
                        logger.Debug("{0}. Creating the bucket... Bucket: \"{1}\"", nameof(BackBlazeClient), configuration.BucketName);
                        client.Execute(new B2CreateBucketRequest(configuration.BucketName, ServiceDefs.BucketType.AllPrivate));
                    }

                    _client = client;
                    return client;
                }
            }
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
