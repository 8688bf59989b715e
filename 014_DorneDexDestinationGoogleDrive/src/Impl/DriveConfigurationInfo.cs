/*
 * Reports the largest upload size the connected Drive account accepts. It queries the service once
 * per instance and caches the outcome. A fresh client built from the configuration sends an about
 * request, the quota fields are logged, and the upload-limit entry whose type is "*" supplies the
 * result. Not connecting, an exception or missing data all yield null.
 */
using System;
using System.Linq;
using NLog;

using Net.Tortevik.Client.GoogleDrive.Business.Interaction;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.GoogleDrive.Impl
{
    /// <summary>
    /// Represents detailed information about Google Drive configuration
    /// </summary>
    public class DriveConfigurationInfo : ConfigurationInfoBase<DriveConfiguration>
    {
        /// <summary>
        /// Pairs a Fetched flag with the value. Once Fetched is set, the cached value is returned
        /// even when it is null, so this instance never retries a failed lookup.
        /// </summary>
        private FetchedValue<long?> _maxFileSize;

        public DriveConfigurationInfo(DriveConfiguration configuration)
            : base(configuration)
        {
        }

        #region Overrides of ConfigurationInfoBase<DriveConfiguration>

        /// <summary>
        /// Получает максимальный размер файла в байтах
        /// </summary>
        /// <returns>Максимальный размер файла в байтах</returns>
        protected override long? DoGetMaxFileSize()
        {
            const string methodName = nameof(DoGetMaxFileSize);

            var log = Log;

            log.Debug("{0}. Begin.", methodName);

            long? maxFileSize;

            if (_maxFileSize.Fetched)
            {
                maxFileSize = _maxFileSize.Value;
            }
            else
            {
                // Builds a new client on each uncached call rather than reusing the client cached
                // by a DriveConnection.
                var client = DriveConnection.CreateDriveClient(Configuration);
                if (client.IsConnected)
                {
                    var request = new DriveAboutRequest();
                    DriveResponse<Net.Tortevik.Client.GoogleDrive.Business.Model.DriveAboutInfo> response = null;

                    // An exception from the request is logged and swallowed. The response then
                    // stays null, and the check that follows turns that into a null result.
                    try
                    {
                        response = client.Execute(request);
                    }
                    catch (Exception exc)
                    {
                        log.Error(exc, "{0}. Error about request.", methodName);
                    }

                    if (response?.Data == null)
                    {
                        maxFileSize = null;
                    }
                    else
                    {
                        log.Debug(
                            "{0}. QuotaBytesTotal: \"{1}\"; QuotaBytesUsed: \"{2}\"; QuotaBytesUsedAggregate: \"{3}\"; QuotaBytesUsedInTrash: \"{4}\"; QuotaType: \"{5}\".",
                            methodName, response.Data.QuotaBytesTotal, response.Data.QuotaBytesUsed, response.Data.QuotaBytesUsedAggregate,
                            response.Data.QuotaBytesUsedInTrash, response.Data.QuotaType);

                        if (response.Data.MaxUploadSizes == null)
                        {
                            maxFileSize = null;
                        }
                        else
                        {
                            if (log.IsTraceEnabled)
                            {
                                log.Debug("{0}. MaxUploadSizes: \"{1}\".", methodName,
                                    string.Join(" | ", response.Data.MaxUploadSizes.Select(x => $"Type:{x.Type}, Size:{x.Size}")));
                            }

                            // Only an entry whose Type is exactly "*" counts. With entries
                            // {Type:"application/pdf", Size:100} and {Type:"*", Size:5000} the
                            // result is 5000. With no "*" entry it is null.
                            maxFileSize = response.Data.MaxUploadSizes.FirstOrDefault(x => x.Type == "*")?.Size;
                        }
                    }
                }
                else
                {
                    maxFileSize = null;
                }

                // Reached on the not-connected, failed and successful paths alike, so every
                // outcome is cached.
                _maxFileSize.Fetched = true;
                _maxFileSize.Value = maxFileSize;
            }

            log.Debug("{0}. Result: \"{1}\".", methodName, maxFileSize);

            return maxFileSize;
        }
        #endregion Overrides of ConfigurationInfoBase<DriveConfiguration>

        #region Static members

        /// <summary>
        /// Resolved through GetCurrentClassLogger on each access instead of being stored in a
        /// field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion Static members
    }
}
