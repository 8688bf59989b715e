/*
 * Builds and parses the names of the meta files kept in a destination's meta folder. Names come
 * from fixed templates, and GetMetaFileInfo reverses them with end-anchored regular expressions.
 * It yields the type, the object name and, for subscriptions, the job id, and turns any other name
 * into Unknown with no object name.
 */
using System;
using System.Text.RegularExpressions;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using NLog;

namespace Net.Tortevik.DorneDex.Job.Core.Destination {
    static class MetaFileNamesHelper
    {
        #region Log

        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion

        private const string MetaDataFolderNameTemplate = "{0}_Meta";

        private const string LogShippingSubscriptionFileNameEnd = "_restore_subscription.meta";
        /// <summary>
        /// The object name is greedy and may contain underscores, because the GUID and the suffix
        /// are anchored to the end; the hex class is upper case, but matching uses IgnoreCase.
        /// </summary>
        private static readonly string LogShippintSubscriptionFileNamePattern =
            $@"^(?'objectName'.+)_(?'jobId'[0-9A-F]{{8}}-[0-9A-F]{{4}}-[0-9A-F]{{4}}-[0-9A-F]{{4}}-[0-9A-F]{{12}}){Regex.Escape(LogShippingSubscriptionFileNameEnd)}$";
        /// <summary>
        /// The D format gives lower-case hyphenated hex, so database Sales yields
        /// Sales_0f8fad5b-d9cb-469f-a165-70867728950e_restore_subscription.meta, which the pattern
        /// accepts only because of IgnoreCase.
        /// </summary>
        private const string LogShippingSubscriptionFileNameTemplate = "{0}_{1:D}" + LogShippingSubscriptionFileNameEnd;

        private const string LastChainBackupsListFileNameEnd = "_lastchain.meta";
        private static readonly string LastChainBackupsListFileNamePattern =
            $@"^(?'objectName'.+){Regex.Escape(LastChainBackupsListFileNameEnd)}$";
        private const string LastChainBackupsListFileNameTemplate = "{0}" + LastChainBackupsListFileNameEnd;

        /// <summary>
        /// Evaluated on each access, so a product named X gives X_Meta.
        /// </summary>
        internal static string MetaDataFolderName =>
            string.Format(MetaDataFolderNameTemplate, ProductProvider.ProductInfo.ProductName);

        internal static DestinationMetaFileInfo GetMetaFileInfo(string fileName) {
            DestinationMetaFileInfo result;

            // A subscription name never ends with the last-chain suffix, so the two patterns
            // cannot both match; Sales_lastchain.meta falls through to the second one with object
            // name Sales.
            var match = Regex.Match(fileName, LogShippintSubscriptionFileNamePattern, RegexOptions.IgnoreCase);
            if( match.Success ) {
                result = new DestinationMetaFileInfo(
                    fileName,
                    MetaFileType.LogShippingSubscriptionFile,
                    match.Groups["objectName"].Value,
                    match.Groups["jobId"].Value
                );
            } else {
                match = Regex.Match(fileName, LastChainBackupsListFileNamePattern, RegexOptions.IgnoreCase);
                if( match.Success ) {
                    result = new DestinationMetaFileInfo(
                        fileName,
                        MetaFileType.LastChainBackupsListFile,
                        match.Groups["objectName"].Value,
                        null
                    );
                } else {
                    result = new DestinationMetaFileInfo(fileName, MetaFileType.Unknown, null, null);
                }
            }

            return result;
        }

        internal static string GetLastChainBackupsListFileName(string dbName) {
            return string.Format(LastChainBackupsListFileNameTemplate, dbName);
        }

        internal static string GetLogShippingSubscriptionFileName(Guid jobOid, string dbName) {
            return string.Format(LogShippingSubscriptionFileNameTemplate, dbName, jobOid);
        }
    }
}
