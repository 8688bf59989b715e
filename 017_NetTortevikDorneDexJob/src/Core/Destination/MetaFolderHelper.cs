/*
 * Reads and writes the meta folder on a backup destination. Last-chain files are XML lists of
 * backup objects and their file names: GenerateMetaFile builds one locally from backup records
 * fetched over local channels, GetMetadataFiles finds them per database on a destination, and
 * ExtractDestinationFiles downloads one and pulls out the file names. Log-shipping subscriptions
 * are marker files whose name alone carries the database and the job id;
 * CreateLogShippingSubscription uploads one through a temporary local file. UpdateMetaInfo caches
 * each destination's classified meta files in a caller-owned dictionary keyed by local id, which
 * CheckLogShippingSubscription reads. Every method except ExtractDestinationFiles logs failures
 * and rethrows them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using System.Xml.XPath;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;

namespace Net.Tortevik.DorneDex.Job.Core.Destination {
    static class MetaFolderHelper
    {
        #region Log

        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion

        #region Methods

        /// <summary>
        /// Scans a destination's meta folder at most once per dictionary. The destination's local
        /// id is the key, so later calls with the same dictionary return without touching the
        /// destination, and the caller decides how long the cache lives.
        /// </summary>
        internal static void UpdateMetaInfo(
            Dictionary<int, List<DestinationMetaFileInfo>> runReportDestinationsMetaFiles,
            IDestination destination
        ) {
            var destinationId = destination.Configuration.Id;
            var log = Log;
            log.Debug($"{nameof(UpdateMetaInfo)}. Begin. DestinationId: \"{destinationId}\".");

            try {
                // A cached empty list also counts as scanned, so a destination without a meta
                // folder is not searched again.
                if( runReportDestinationsMetaFiles.ContainsKey( destinationId.LocalId ) ) {
                    log.Debug($"{nameof(UpdateMetaInfo)}. The destination is alredy scanned.");
                } else {
                    log.Debug($"{nameof(UpdateMetaInfo)}. Scanning the destination...");

                    var metaFolder = destination.FileHandler.GetFolder( MetaFileNamesHelper.MetaDataFolderName );

                    List<DestinationMetaFileInfo> metaFiles;
                    // A missing folder stores an empty list rather than nothing, which keeps the
                    // key present for the indexer in CheckLogShippingSubscription.
                    if( metaFolder == null ) {
                        log.Debug($"{nameof( UpdateMetaInfo )}. Metafolder doesn't exist.");

                        metaFiles = new List<DestinationMetaFileInfo>();
                    } else {
                        // Every file name is classified and Unknown ones are dropped, so the cache
                        // holds only subscription and last-chain entries, each with an object name
                        // taken from its regex match.
                        metaFiles = destination.FileHandler
                            .Search( metaFolder, "*", DestinationItemType.File )
                            .Select( p => MetaFileNamesHelper.GetMetaFileInfo( p.Name ) )
                            .Where(p => p.MetaFileType != MetaFileType.Unknown)
                            .ToList();
                    }

                    // The entry is added only after a full scan; if the scan throws, nothing is
                    // cached and the next call scans again.
                    runReportDestinationsMetaFiles.Add( destinationId.LocalId, metaFiles );
                }
            }
            catch( Exception ex ) {
                log.Error(ex, $"{nameof( UpdateMetaInfo )}");
                throw;
            }
            log.Debug($"{nameof( UpdateMetaInfo )}. Return.");
        }

        /// <summary>
        /// Builds the local copy of a subscription marker in the system temp folder, under the same
        /// name it will have on the destination. An existing file with that name is reused as is;
        /// the text is fixed, and only the name carries the database and the job id.
        /// </summary>
        private static FileInfo CreateLogShippingSubscriptionFile(Guid jobOid, string dbName) {
            var log = Log;

            log.Debug($"{nameof( CreateLogShippingSubscriptionFile )}. Begin. JobOid: \"{jobOid}\"; DbName: \"{dbName}\".");

            FileInfo result;
            try {
                var tempFolderPath = Path.GetTempPath();
                var fileName = MetaFileNamesHelper.GetLogShippingSubscriptionFileName(jobOid, dbName);
                result = new FileInfo(Path.Combine(tempFolderPath, fileName));

                if( result.Exists ) {
                    log.Trace($"{nameof( CreateLogShippingSubscriptionFile )}. The file already exists. File: \"{result.FullName}\".");
                } else {
                    log.Trace($"{nameof( CreateLogShippingSubscriptionFile )}. Create file. File: \"{result.FullName}\".");

                    var content = $"{ProductProvider.ProductInfo.ProductName} notification file for restore jobs subscription.";
                    File.WriteAllText(result.FullName, content);
                }
            } catch( Exception ex ) {
                log.Error(ex, $"{nameof( CreateLogShippingSubscriptionFile )}");
                throw;
            }

            log.Debug($"{nameof( CreateLogShippingSubscriptionFile )}. Return: \"{result.FullName}\".");
            return result;
        }

        /// <summary>
        /// Looks the subscription file up by its exact name instead of using the cached list, so it
        /// reflects the destination's current contents. With no meta folder the answer is false,
        /// and no file lookup is made.
        /// </summary>
        internal static bool IsLogShippingSubscriptionExists(this IDestination destination, Guid jobOid, string dbName) {
            var log = Log;

            log.Debug($"{nameof( IsLogShippingSubscriptionExists )}. Begin. DestinationId: \"{destination.Configuration.Id}\"; JobOid: \"{jobOid}\"; DbName: \"{dbName}\".");

            bool result;
            try {
                var metaDataFolder = destination.FileHandler.GetFolder(MetaFileNamesHelper.MetaDataFolderName);
                if( metaDataFolder == null ) {
                    result = false;
                } else {
                    Log.Debug($"{nameof(IsLogShippingSubscriptionExists)}. MetaFolder already exists.");

                    result = destination.FileHandler.GetFile( 
                        metaDataFolder, 
                        MetaFileNamesHelper.GetLogShippingSubscriptionFileName(jobOid, dbName)
                    ) != null;
                }
            } catch( Exception ex ) {
                log.Error(ex, $"{nameof( IsLogShippingSubscriptionExists )}");
                throw;
            }

            log.Debug($"{nameof( IsLogShippingSubscriptionExists )}. Return: \"{result}\".");
            return result;
        }

        /// <summary>
        /// Returns the last-chain files for the given databases in the order given, skipping
        /// databases that have none. With no meta folder the result is an empty array and databases
        /// is never enumerated.
        /// </summary>
        internal static IDestinationFileInfo[] GetMetadataFiles(this IDestination destination, IEnumerable<string> databases) {
            var log = Log;

            log.Debug($"{nameof( GetMetadataFiles )}. Begin. DestinationId: \"{destination.Configuration.Id}\".");

            IDestinationFileInfo[] result;
            try {
                var metadataFiles = new List<IDestinationFileInfo>();

                var folderName = MetaFileNamesHelper.MetaDataFolderName;
                var metadataFolder = destination.FileHandler.GetFolder(folderName);
                if( metadataFolder == null ) {
                    log.Debug($"{nameof( GetMetadataFiles )}. Metadada folder not found.");
                } else {
                    foreach( var database in databases ) {
                        log.Debug($"{nameof( GetMetadataFiles )}. Get metadata file for the database. " +
                                  $"Database: \"{database}\".");

                        // Database Sales, for example, looks for Sales_lastchain.meta.
                        var fileName = MetaFileNamesHelper.GetLastChainBackupsListFileName(database);
                        var metaFile = destination.FileHandler.GetFile(metadataFolder, fileName);
                        if( metaFile == null ) {
                            log.Debug($"{nameof( GetMetadataFiles )}. The meta data file does not exist. " +
                                      $"LastChainFileName: \"{fileName}\".");
                            continue;
                        }

                        log.Debug($"{nameof( GetMetadataFiles )}. Get the meta data file. File: \"{metaFile.Name}\".");

                        metadataFiles.Add(metaFile);
                    }
                }

                result = metadataFiles.ToArray();
            }
            catch( Exception ex ) {
                log.Error(ex, $"{nameof( GetMetadataFiles )}");
                throw;
            }
            log.Debug($"{nameof( GetMetadataFiles )}. Return. Count: \"{result.Length}\".");
            return result;
        }

        /// <summary>
        /// Downloads a last-chain file into tempFolder and returns the non-empty file names it
        /// lists. Download and XML parse errors reach the caller directly, without being caught or
        /// logged here.
        /// </summary>
        internal static string[] ExtractDestinationFiles(
            this IDestination destination,
            IDestinationFileInfo metadataFile,
            DirectoryInfo tempFolder
        ) {
            var log = Log;

            log.Debug($"{nameof( ExtractDestinationFiles )}. Begin. MetadataFile: \"{metadataFile.Name}\".");

            FileInfo localFileInfo = null;

            // The downloader is disposed right after the transfer; LocalFileInfo is read inside
            // the using block, before disposal.
            using( var downloader = new FileDownloadToFolderHandler( metadataFile, tempFolder ) ) {
                destination.FileHandler.DownloadFile( downloader );
                localFileInfo = downloader.LocalFileInfo;
            }

            // The path and the FilaName attribute name must stay in step with what
            // GenerateMetaFile writes; File elements without that attribute, or with an empty
            // value, are dropped.
            string[] result = XDocument.Load(localFileInfo.FullName)
                .XPathSelectElements( "LastChain/Backups/BackupObject/File" )
                .Select( x => x.Attribute( "FilaName" )?.Value )
                .Where( x => !string.IsNullOrEmpty( x ) ).ToArray();

            log.Debug($"{nameof( ExtractDestinationFiles )}. Return. Length: \"{result.Length}\".");
            return result;
        }

        /// <summary>
        /// Makes sure a subscription marker exists on the destination, creating the meta folder
        /// when needed. A marker that is already there is left untouched, so a repeated call
        /// uploads nothing.
        /// </summary>
        internal static void CreateLogShippingSubscription(this IDestination destination, Guid jobOid, string dbName) {
            var log = Log;
            log.Debug($"{nameof( CreateLogShippingSubscription )}. Begin. JobOid: \"{jobOid}\"; DbName: \"{dbName}\".");

            try {
                var metaDataFolder = destination.FileHandler.GetFolder(MetaFileNamesHelper.MetaDataFolderName);
                log.Debug($"{nameof( CreateLogShippingSubscription )}. MetaDataFolder: \"{metaDataFolder}\".");

                IDestinationFileInfo destinationFile;
                if( metaDataFolder == null ) {
                    // A newly created folder is empty, so the file lookup is skipped and the
                    // upload always follows.
                    metaDataFolder = destination.FileHandler.CreateFolder(MetaFileNamesHelper.MetaDataFolderName);

                    destinationFile = null;
                } else {
                    var fileName = MetaFileNamesHelper.GetLogShippingSubscriptionFileName(jobOid, dbName);
                    log.Debug($"{nameof( CreateLogShippingSubscription )}. LogShippingSubscriptionFileName: \"{fileName}\".");

                    destinationFile = destination.FileHandler.GetFile(metaDataFolder, fileName);
                }
                log.Debug($"{nameof( CreateLogShippingSubscription )}. DestinationFile: \"{destinationFile}\".");

                if( destinationFile == null ) {
                    log.Debug($"{nameof( CreateLogShippingSubscription )}. Upload the destination file. File: \"{destinationFile}\".");

                    // The temporary local file is deleted in finally, whether or not the upload
                    // succeeds.
                    var localFile = CreateLogShippingSubscriptionFile(jobOid, dbName);

                    try {
                        destination.FileHandler.UploadFile(metaDataFolder, new LocalFileInfo(localFile));
                    }
                    finally {
                        // Delete errors are logged and swallowed, so they never replace an upload
                        // exception or turn a successful upload into a failure.
                        try {
                            if( localFile.Exists ) {
                                localFile.Delete();
                            }
                        }
                        catch( Exception ex ) {
                            log.Error( ex, $"{nameof( CreateLogShippingSubscription )}. " +
                                           $"Failed to delete local LogShipping subscription file. " +
                                           $"File: \"{localFile.FullName}\"." );
                        }
                    }
                } else {
                    log.Debug($"{nameof( CreateLogShippingSubscription )}. The destination file already exist. " +
                              $"File: \"{destinationFile}\".");
                }
            } catch( Exception ex ) {
                log.Error(ex, $"{nameof( CreateLogShippingSubscription )}");
                throw;
            }

            log.Debug($"{nameof( CreateLogShippingSubscription )}. Return.");
        }

        /// <summary>
        /// Returns true when any cached meta file of the destination, subscription or last-chain
        /// alike, has the given object name, compared case-insensitively with the invariant
        /// culture. The destination is scanned only on the first call for its local id.
        /// </summary>
        internal static bool CheckLogShippingSubscription(
            Dictionary<int, List<DestinationMetaFileInfo>> runReportDestinationsMetaFiles,
            IDestination destination,
            string objectName
        ) {
            var log = Log;

            log.Debug($"{nameof( CheckLogShippingSubscription )}. Begin. ObjectName: \"{objectName}\".");

            bool result;
            try {
                UpdateMetaInfo(runReportDestinationsMetaFiles, destination);

                // UpdateMetaInfo always leaves an entry for this id, so this indexer does not
                // throw KeyNotFoundException.
                result = runReportDestinationsMetaFiles[destination.Configuration.Id.LocalId]
                    .Any(info => info.ObjectName.Equals(objectName, StringComparison.InvariantCultureIgnoreCase));
            }
            catch( Exception ex ) {
                log.Error(ex, $"{nameof( CheckLogShippingSubscription )}");
                throw;
            }

            log.Debug($"{nameof( CheckLogShippingSubscription )}. Return: \"{result}\".");
            return result;
        }

        /// <summary>
        /// Builds a last-chain XML file for a backup object and a destination, and saves it as
        /// outFileName inside directory, overwriting any file of that name. One backup-log channel
        /// call fetches the backups for restore, then one more call per backup object fetches its
        /// details.
        /// </summary>
        internal static FileInfo GenerateMetaFile(long backupObjectId, string outFileName, DestinationId destinationId, DirectoryInfo directory) {
            var log = Log;

            log.Debug("{0}. Begin. BackupObjectId: \"{1}\". OutFileName: \"{2}\". DestinationId: \"{3}\". Directory: \"{4}\".",
                      nameof(GenerateMetaFile), backupObjectId, outFileName, destinationId, directory);

            FileInfo result;
            try {
                var backupInfos = LocalChannels.CreateBackupLogChannelFactory()
                                               .UsingF(x => x.GetBackupsForRestoreEx(backupObjectId, destinationId), true, 3, 1000);

                // The resulting shape is LastChain, then Backups, then BackupObject with
                // BackupType and TimeStamp, then File with FilaName and an optional Outid;
                // ExtractDestinationFiles reads the FilaName values back.
                var xDocument = new XDocument();
                var lastChain = new XElement("LastChain");
                xDocument.Add(lastChain);

                var backups = new XElement("Backups");
                lastChain.Add(backups);
                
                foreach( var backupInfo in backupInfos ) {
                    foreach( var backupObject in backupInfo.BackupObjects ) {
                        var backupObjectInfo = LocalChannels.CreateBackupLogChannelFactory()
                                                .UsingF(x => x.GetBackupObjectInfo(backupObject.Id.Value), true, 3, 1000);

                        // BackupAt must have a value, or .Value throws; the time is converted to
                        // UTC and written in the current culture's default format.
                        var backupObjectXml = new XElement("BackupObject",
                                                           new XAttribute("BackupType",
                                                                          new DbSqlBackupType(backupObjectInfo.ObjectType, false).ToChar()),
                                                           new XAttribute("TimeStamp", backupObjectInfo.BackupAt.Value.ToUniversalTime().ToString()));
                        foreach( var objectFileInfo in backupObjectInfo.ObjectFileInfos ) {
                            var xFile = new XElement("File", new XAttribute("FilaName", objectFileInfo.FileName));
                            // Outid is written only when it is non-empty, so readers must treat it
                            // as optional.
                            if( !string.IsNullOrEmpty(objectFileInfo.OutId) ) {
                                xFile.Add(new XAttribute("Outid", objectFileInfo.OutId));
                            }

                            backupObjectXml.Add(xFile);
                        }

                        backups.Add(backupObjectXml);
                    }
                }

                var fileName = Path.Combine(directory.FullName, outFileName);
                
                xDocument.Save(fileName);

                result = new FileInfo(fileName);
            }
            catch( Exception ex ) {
                log.Error(ex, $"{nameof( GenerateMetaFile )}");
                throw;
            }

            log.Debug($"{nameof( GenerateMetaFile )}. Return: \"{result}\".");
            return result;
        }
        #endregion
    }
}
