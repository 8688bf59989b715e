/*
 * Manages the S3 client behind a destination connection. The S3Transfer property builds one
 * TransferUtility per connection under a lock, choosing an Amazon or an S3-compatible setup from
 * the destination's configuration type. For Amazon, the client starts on the configured or default
 * region and the bucket's real region is queried. Depending on the answer, the bucket is created,
 * the client is rebuilt for the bucket's region, or an error is raised; transfer acceleration is
 * checked last. DoOpenConnection forces that build and then sets the file handler's current
 * folder, while DoCloseConnection disposes the client so a later S3Transfer access builds a new
 * one.
 */
using System;
using System.Linq;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using JetBrains.Annotations;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Defs.Meta.AmazonS3;
using AwsS3Endpoint = Net.Tortevik.DorneDex.Destination.Defs.Meta.AmazonS3.S3Endpoint;
using NLog;
using Resources = Net.Tortevik.DorneDex.Client.Resources;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl {
    public class S3Connection : ConnectionBase {
        /// <summary>
        /// Written only under _syncRoot but read without the lock by S3Transfer; volatile lets the
        /// double-checked read see a fully built instance, and null means no client exists yet or
        /// it was closed.
        /// </summary>
        private volatile TransferUtility _transferUtility;

        /// <summary>
        /// Accelerate status text that counts as enabled when the status isn't a plain boolean; it
        /// is compared ignoring case.
        /// </summary>
        [NotNull] private const string EnabledValue = "Enabled";
        [NotNull] private readonly object _syncRoot;


        public S3Connection([NotNull] IDestination destination) : base(destination) {
            _syncRoot = new object();
        }


        protected override void DoOpenConnection(bool tryCreateFolderIfNotExists = true) {
            Log.Debug("{0}. Begin. TryCreateFolderIfNotExists: \"{1}\".", nameof(DoOpenConnection), tryCreateFolderIfNotExists);

            // Reading the property builds the client now, so region, bucket and acceleration
            // errors surface on open rather than at the first transfer.
            var transfer = S3Transfer; // Initialize the transfer client.
            var handler = Destination.FileHandler as S3FileHandler;

            // With folder creation turned off, the handler's CurrentFolder is left as it was.
            if (!tryCreateFolderIfNotExists) {
                Log.Debug("{0}. Skip setting CurrentFolder (tryCreateFolderIfNotExists is false).", nameof(DoOpenConnection));
            }
            else {
                var s3Configuration = Destination.JobDestinationInfo as IS3JobDestination;

                if (s3Configuration != null) {
                    var path = s3Configuration.Path;
                    if (string.IsNullOrEmpty(path)) {
                        handler.CurrentFolder = S3FolderInfo.CreateRootFolderInfo();
                    }
                    else {
                        // Uses an existing folder for the path, else tries to create it, and falls
                        // back to the bucket root if both return null.
                        handler.CurrentFolder = handler.GetFolderByPath(path)
                            ?? handler.CreateFolderByPath(path)
                            ?? S3FolderInfo.CreateRootFolderInfo();
                    }
                }
                else {
                    // Job info that isn't an IS3JobDestination carries no path, so the root is
                    // used.
                    handler.CurrentFolder = S3FolderInfo.CreateRootFolderInfo();
                }
            }

            Log.Debug("{0}. Return.", nameof(DoOpenConnection));
        }


        protected override void DoCloseConnection(bool dispose) {
            Log.Debug("{0}. Begin. Dispose: \"{1}\".", nameof(DoCloseConnection), dispose);

            // The S3 client is disposed explicitly before the TransferUtility; clearing the field
            // afterwards lets the next S3Transfer access build a fresh client.
            if (_transferUtility != null) {
                _transferUtility.S3Client.Dispose();

                _transferUtility.Dispose();
                _transferUtility = null;
            }

            Log.Debug("{0}. Return.", nameof(DoCloseConnection));
        }


        internal TransferUtility S3Transfer {
            get {
                // Double-checked locking: the outer test skips the lock once a client exists, and
                // the inner test stops two threads that both saw null from each building a client.
                if (_transferUtility == null)
                    lock (_syncRoot)
                        if (_transferUtility == null) {
                            // The configuration's runtime type picks the builder; any other type,
                            // including null, throws and leaves the field null.
                            switch (Destination.Configuration) {
                                case S3Configuration config:
                                    _transferUtility = CreateAmazonClient(config);
                                    break;

                                case S3CompatibleConfiguration config:
                                    _transferUtility = CreateS3CompatibleClient(config);
                                    break;

                                default:
                                    throw new InvalidOperationException(
                                        $"Unexpected S3 configuration: \"{Destination.Configuration?.GetType()}\"."
                                    );
                            }
                        }

                return _transferUtility;
            }
        }


        private TransferUtility CreateS3CompatibleClient(S3CompatibleConfiguration config) {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(CreateS3CompatibleClient));

            var accessInfo = config.AccessInfo as S3AccessInfo;

            // ServiceURL points the client at the custom endpoint instead of an AWS region;
            // path-style addressing is forced only when the configuration asks for it.
            var s3Config = new AmazonS3Config {
                ServiceURL = config.EndPoint,
                ForcePathStyle = config.AddressingMode == S3AddressingMode.PathStyle,
                Timeout = TimeSpan.FromMinutes(3),
                MaxErrorRetry = 3,
                RetryMode = RequestRetryMode.Standard // See. https://docs.aws.amazon.com/sdkref/latest/guide/feature-retry-behavior.html
            };

            // A blank or whitespace-only signing region is ignored, leaving the SDK default.
            var authReg = config.AuthenticationRegion?.Trim();
            if (!string.IsNullOrEmpty(authReg)) {
                s3Config.AuthenticationRegion = authReg;
            }

            var transfer = new TransferUtility(
                new AmazonS3Client(accessInfo.AccessKey, accessInfo.SecretKey, s3Config)
            );

            log.Debug("{0}. Return: \"{1}\".", nameof(CreateS3CompatibleClient), transfer);
            return transfer;
        }


        private TransferUtility CreateAmazonClient(S3Configuration config) {
            var log = Log;

            log.Debug("{0}. Begin. ConfigRegion: \"{1}\"; ConfigBucketName: \"{2}\"; ConfigStorageClass: \"{3}\"; ConfigTransferAcceleration: \"{4}\".",
                nameof(CreateAmazonClient), config.Region, config.BucketName, config.StorageClass, config.TransferAcceleration);

            var accessInfo = config.AccessInfo as S3AccessInfo;

            // With a configured region, a matching endpoint entry must exist or a
            // DestinationException is thrown; without one, the us-east-1 entry is used, and First
            // throws if the table lacks it.
            var s3Region = !string.IsNullOrEmpty(config.Region)
                ? AwsS3Endpoint.Items.FirstOrDefault(x => x.EqualsByRegion(config.Region)) ?? throw new DestinationException(ExceptionInfo.GetEmpty(), string.Format(Resources.Data.Strings.Dst_AwsS3RegionNotFoundError1, config.Region))
                : AwsS3Endpoint.Items.First(x => x.Region == "us-east-1") /* Default region ID */;

            // Maps the entry to an SDK RegionEndpoint by its system name or any of its alternate
            // names, ignoring case; no match throws.
            var endpoint = RegionEndpoint.EnumerableAllRegions.FirstOrDefault(x =>
                               x.SystemName.Equals(s3Region.Region, StringComparison.CurrentCultureIgnoreCase)
                               || (s3Region.AlterRerions != null && s3Region.AlterRerions.Any(x1 => x1.Equals(x.SystemName, StringComparison.CurrentCultureIgnoreCase)))
                           ) ?? throw new DestinationException(ExceptionInfo.GetEmpty(), string.Format(Resources.Data.Strings.Dst_AwsS3RegionNotFoundError1, config.Region));

            log.Debug("{0}. S3Endpoint: \"{1}\".", nameof(CreateAmazonClient), endpoint);

            TransferUtility transfer = null;
            try {
                transfer = new TransferUtility(new AmazonS3Client(accessInfo.AccessKey, accessInfo.SecretKey,
                    new AmazonS3Config {
                        RegionEndpoint = endpoint,
                        AuthenticationRegion = endpoint.SystemName,
                        Timeout = TimeSpan.FromMinutes(3),
                        MaxErrorRetry = 3,
                        RetryMode = RequestRetryMode.Standard, // See. https://docs.aws.amazon.com/sdkref/latest/guide/feature-retry-behavior.html
                    }));

                log.Debug("{0}. Getting the bucket location... BucketName: \"{1}\"; RegionEndpoint: \"{2}\"; AuthenticationRegion: \"{3}\".", nameof(CreateAmazonClient), config.BucketName,
                    transfer.S3Client.Config.RegionEndpoint, transfer.S3Client.Config.AuthenticationRegion);
                // A null result means the bucket doesn't exist or can't be read with these
                // credentials, as decided in GetBucketRegion.
                var bucketLocation = GetBucketRegion(transfer.S3Client, config.BucketName);
                log.Debug("{0}. BucketLocation: \"{1}\".", nameof(S3Transfer), bucketLocation);

                // For a missing bucket, the client's own region becomes the new bucket's region,
                // with us-east-1 expressed as an empty region.
                if (bucketLocation == null) {
                    var region = transfer.S3Client.Config.RegionEndpoint.SystemName == "us-east-1"
                        ? string.Empty // The "us-east-1" value isn't supported.
                        : transfer.S3Client.Config.RegionEndpoint.SystemName;
                    bucketLocation = new S3Region(region);

                    // Create the bucket
                    CreateBucket(transfer.S3Client, bucketLocation, config.BucketName);
                } else if (!s3Region.EqualsByRegion(bucketLocation.Value)) {
                    // I.e. it isn't expected behavior the GetBucketRegion returns not valid location. Just an ordinary situation when the endpoint is not match with the AWS bucket.
                    log.Debug("{0}. The bucket is in another location. Location: \"{1}\"; BucketLocation: \"{2}\".", nameof(CreateAmazonClient), s3Region?.Endpoint, bucketLocation.Value);

                    // Example: with no region configured, the client starts on us-east-1; the
                    // bucket reports eu-west-1, which doesn't match, so the client is disposed and
                    // rebuilt for eu-west-1. With a region configured, the same mismatch is
                    // reported as an error instead.
                    if (string.IsNullOrEmpty(config.Region)) {
                        transfer.Dispose();
                        endpoint = RegionEndpoint.GetBySystemName(bucketLocation.Value);

                        log.Debug("{0}. The config endpoint is not defined. Use the bucket location. BucketLocation: \"{1}\".", nameof(CreateAmazonClient), endpoint);

                        transfer = new TransferUtility(new AmazonS3Client(accessInfo.AccessKey, accessInfo.SecretKey,
                            new AmazonS3Config {
                                RegionEndpoint = endpoint,
                                AuthenticationRegion = endpoint.SystemName,
                                Timeout = TimeSpan.FromMinutes(3),
                                MaxErrorRetry = 3,
                                RetryMode = RequestRetryMode.Standard, // See. https://docs.aws.amazon.com/sdkref/latest/guide/feature-retry-behavior.html
                            }));
                    } else {
                        log.Error("{0}. Invalid configured bucket location. ConfiguredBucketLocation: \"{1}\"; CurrentBucketLocation: \"{2}\"; S3Region: \"{3}\".",
                            nameof(CreateAmazonClient), transfer.S3Client.Config.RegionEndpoint.SystemName, bucketLocation.Value, s3Region);

                        // The error names the bucket's region as "id: name" when the endpoint
                        // table knows it, else as the raw location.
                        var region = AwsS3Endpoint.Items.FirstOrDefault(x => x.EqualsByRegion(bucketLocation.Value));
                        var regionId = region == null ? bucketLocation.Value : $"{region.Region}: {region.RegionName}";

                        throw new DestinationException(ExceptionInfo.GetEmpty(), string.Format(Resources.Data.Strings.Dst_AWS_S3_BucketIncorrectRegionError2, config.BucketName, regionId));
                    }
                }

                // Runs after any rebuild, so acceleration is checked and enabled on the client
                // that is actually returned.
                if (config.TransferAcceleration == true) {
                    log.Debug("{0}. Get the bucket transfer acceleration value. Bucket: \"{1}\".", nameof(CreateAmazonClient), config.BucketName);
                    var currentAccelerateEndpoint = GetBucketTransferAcceleration(transfer.S3Client, config.BucketName);
                    log.Debug("{0}. Bucket: \"{1}\"; CurrentAccelerateEndpoint: \"{2}\".", nameof(CreateAmazonClient), config.BucketName, currentAccelerateEndpoint);

                    if (!currentAccelerateEndpoint) {
                        // Acceleration requested but off on the bucket throws, marked canContinue;
                        // the catch below then disposes the client.
                        throw new DestinationException(ExceptionInfo.GetEmpty(), string.Format(Resources.Data.Strings.Dst_ASW_S3BucketTransferAccelerateDisabledError1, config.BucketName), canContinue:true);
                    }

                    log.Debug("{0}. Enable transfer acceleration.", nameof(CreateAmazonClient));
                    (transfer.S3Client.Config as AmazonS3Config).UseAccelerateEndpoint = true;
                } else {
                    log.Debug("{0}. Transfer acceleration is disabled.", nameof(CreateAmazonClient));
                }
            } catch {
                transfer?.Dispose();
                throw;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(CreateAmazonClient), transfer);
            return transfer;
        }


        private static void CreateBucket(IAmazonS3 s3Client, S3Region region, string bucketName) {
            var log = Log;

            log.Debug("{0}. Begin. S3Client: \"{1}\"; Region: \"{2}\"; BucketName: \"{3}\".", nameof(CreateBucket), s3Client, region, bucketName);

            // BucketRegion stays null when the region equals S3Region.USEast1, and UseClientRegion
            // asks the SDK to create the bucket in the client's configured region.
            var request = new PutBucketRequest {
                BucketName = bucketName,
                BucketRegion = (S3Region.USEast1 == region) ? null : region,
                UseClientRegion = true,
            };

            s3Client.PutBucket(request);

            log.Debug("{0}. Return.", nameof(CreateBucket));
        }


        [CanBeNull]
        private static S3Region GetBucketRegion(IAmazonS3 s3Client, string bucketName) {
            var log = Log;

            log.Debug("{0}. Begin. S3Client: \"{1}\"; BucketName: \"{2}\".", nameof(GetBucketRegion), s3Client, bucketName);

            S3Region result;
            try {
                var request = new GetBucketLocationRequest {BucketName = bucketName};
                var response = s3Client.GetBucketLocation(request);
                result = response.Location;
            } catch (AmazonS3Exception ex) {
                // Statuses 401, 403, 404, 501 and 505 are read as "no usable location" and return
                // null, which makes CreateAmazonClient try to create the bucket; any other status
                // is logged and rethrown.
                switch (ex.StatusCode) {
                    case System.Net.HttpStatusCode.Unauthorized:
                    case System.Net.HttpStatusCode.Forbidden:
                    case System.Net.HttpStatusCode.NotFound:
                    case System.Net.HttpStatusCode.NotImplemented:
                    case System.Net.HttpStatusCode.HttpVersionNotSupported:
                        log.Debug("{0}. Set \"null\" value for the status: \"{1}\".", nameof(GetBucketRegion), ex.StatusCode);
                        result = null;
                        break;

                    default:
                        log.Error(ex, "{0}. Can't get the bucket location. RegionEndpoint: \"{1}\"; BucketName: \"{2}\".",
                            nameof(GetBucketRegion), s3Client.Config.RegionEndpoint, bucketName);
                        throw;
                }
            }

            // An empty location is replaced by the Region of the endpoint entry matching an empty
            // value, or by null if no entry matches.
            if (result == string.Empty) {
                result = AwsS3Endpoint.Items.FirstOrDefault(x => x.EqualsByRegion(result))?.Region;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetBucketRegion), result);
            return result;
        }


        private static bool GetBucketTransferAcceleration(IAmazonS3 s3Client, string bucketName) {
            var log = Log;

            log.Debug("{0}. Begin. S3Client: \"{1}\"; BucketName: \"{2}\".", nameof(GetBucketTransferAcceleration), s3Client, bucketName);

            bool result;
            try {
                var response = s3Client.GetBucketAccelerateConfiguration(new GetBucketAccelerateConfigurationRequest {
                    BucketName = bucketName,
                });

                // A missing status gives false and boolean text is parsed directly; any other text
                // is true only if it equals "Enabled" ignoring case, so "Suspended" gives false.
                if (response.Status == null) {
                    result = false;
                } else if (!bool.TryParse(response.Status?.Value, out result)) {
                    result = EnabledValue.Equals(response.Status.Value, StringComparison.InvariantCultureIgnoreCase);
                }
            } catch (AmazonS3Exception ex) {
                // Unlike GetBucketRegion, 404 is not in this list and is rethrown; the listed
                // statuses count as acceleration disabled.
                switch (ex.StatusCode) {
                    case System.Net.HttpStatusCode.Unauthorized:
                    case System.Net.HttpStatusCode.Forbidden:
                    case System.Net.HttpStatusCode.NotImplemented:
                    case System.Net.HttpStatusCode.HttpVersionNotSupported:
                        result = false;
                        log.Debug(ex, "{0}. Set \"{1}\" value for the status: \"{2}\".", nameof(GetBucketTransferAcceleration), result, ex.StatusCode);
                        break;

                    default:
                        log.Error(ex, nameof(GetBucketTransferAcceleration));
                        throw;
                }
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetBucketTransferAcceleration), result);

            return result;
        }


        public override bool IsLongConnectionSupported => false;

        /// <summary>
        /// A logger is fetched on every access, so the methods copy it into a local first.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
