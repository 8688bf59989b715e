using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using Net.Tortevik.DorneDex.Destination.Box.Impl;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using Net.Tortevik.DorneDex.Destination.OneDrive.Impl;
using Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl;
using Net.Tortevik.DorneDex.Destination.YandexDisk.Impl;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Core;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.WebLog;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Azure;
using PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;
using PRINORA.Channel.Contract.DataContract.Destination.BackBlaze;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Destination.S3Compatible;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;
using PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
using PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup;
using DorneDex.Destination.AzureStorage2.Impl;
using DorneDex.Destination.BackBlaze.Impl;
using DorneDex.Destination.Dropbox.Impl;
using DorneDex.Destination.GoogleDrive.Impl;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Local;
using ObjectBackupType = Net.Tortevik.DorneDex.Job.Business.Common.BackupType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
    public static partial class Convectors
    {
        /// <summary>
        /// Converts the job's backup object types into desktop flags. Each flag is true if at least
        /// one entry has that type. Duplicates collapse into one flag, and an empty collection
        /// gives all flags false.
        /// </summary>
        public static BackupTypes ToDesktopData(this Collection<IBackupObjectType> collection)
        {
            return new BackupTypes
            {
                Full = collection.Any(type => type.BackupType == ObjectBackupType.FULL),
                Diff = collection.Any(type => type.BackupType == ObjectBackupType.DIFF),
                Tran = collection.Any(type => type.BackupType == ObjectBackupType.TRANSACTIONLOG),
                Folder = collection.Any(type => type.BackupType == ObjectBackupType.FOLDER),
                Inc = collection.Any(type => type.BackupType == ObjectBackupType.INC)
            };
        }

        /// <summary>
        /// Copies the settings shared by all destination kinds from the desktop data onto a service
        /// destination. Each ToJobDestinationService overload calls this after setting its own
        /// fields, so shared values are never overwritten by the specific ones.
        /// </summary>
        public static void AddBaseSettings(this JobDestinationInfoBase x, JobDestinationSettings y)
        {
            x.BackupTypes = y.BackupTypes.ToBackupObject();
            x.IncKeepInfo = y.IncKeepInfo.ToServiceData();
            x.KeepInfo = y.KeepInfo.ToServiceData();
            x.GfsKeepInfo = y.GfsKeepInfo.ToServiceData();
            x.JobDestinationType = y.JobDestinationType;
            // Every destination built here gets order 0; any ordering between several destinations
            // must be set by the caller afterwards.
            x.Ord = 0;
            x.Path = y.Path;
            // Always marks the destination as verified after upload; the flag only picks the
            // outcome of a failed check: ERROR when ErrorOnFileValidation is set, otherwise
            // WARNING.
            x.VerificationAfterUploading = y.ErrorOnFileValidation
                ? (IVerificationAction)new VerificationAction(true, Severity.ERROR)
                : new VerificationAction(true, Severity.WARNING);
            x.UseCleanupScanMode = y.UseCleanupScanMode;
            x.SearchInSubfolders = y.SearchInSubfolders;
            x.IsUploadSpeedLimitEnabled = y.IsUploadSpeedLimitEnabled;
            x.MaxUploadSpeedKilobytesPerSecond = y.MaxUploadSpeedKilobytesPerSecond;
        }

        public static DriveJobDestinationInfo ToJobDestinationService(
            this JobDestinationGoogleDriveInfo x)
        {
            var result = new DriveJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        public static OneDriveJobDestinationInfo ToJobDestinationService(
            this JobDestinationOneDriveInfo x)
        {
            var result = new OneDriveJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        public static BoxJobDestinationInfo ToJobDestinationService(
            this JobDestinationBoxInfo x)
        {
            var result = new BoxJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        public static OneDrive4BusinessJobDestinationInfo ToJobDestinationService(
            this JobDestinationOneDrive4BusinessInfo x)
        {
            var result = new OneDrive4BusinessJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// Besides the shared settings, S3 copies the client's parallel thread count as the maximum
        /// number of concurrent uploads.
        /// </summary>
        public static S3JobDestinationInfo ToJobDestinationService(
            this JobDestinationAmazonS3Info x)
        {
            var result = new S3JobDestinationInfo
            {
                MaxConcurrentUploads =
                    x.AmazonSettingsInfo.MultipleParallelThread
            };
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// Same as the S3 mapping, but reads the thread count from the S3-compatible settings
        /// block.
        /// </summary>
        public static S3CompatibleJobDestinationInfo ToJobDestinationService(
            this JobDestinationS3CompatibleInfo x)
        {
            var result = new S3CompatibleJobDestinationInfo
            {
                MaxConcurrentUploads =
                    x.S3SettingsInfo.MultipleParallelThread
            };
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        public static DropboxJobDestinationInfo ToJobDestinationService(
            this JobDestinationDropboxInfo x)
        {
            var result = new DropboxJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// For Azure, the concurrent upload limit is copied from the client's Azure settings.
        /// </summary>
        public static StorageJobDestinationInfo ToJobDestinationService(
            this JobDestinationAzureInfo x)
        {
            var result = new StorageJobDestinationInfo
                {MaxConcurrentUploads = x.AzureSettingsInfo.MaxConcurrentUploads};
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// For FTP, the keep-alive switch and its interval are carried over to the transfer
        /// settings.
        /// </summary>
        public static FtpJobDestinationInfo ToJobDestinationService(
            this JobDestinationFtpInfo x)
        {
            var result = new FtpJobDestinationInfo
            {
                KeepAliveDuringTransfer = x.FtpDestinationSettingsInfo.KeepAlive,
                KeepAliveDuringTransferInterval =
                    x.FtpDestinationSettingsInfo.Interval
            };
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        public static FolderJobDestinationInfo ToJobDestinationService(
            this JobDestinationFolderInfo x)
        {
            var result = new FolderJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        public static BackBlazeJobDestinationInfo ToJobDestinationService(
            this JobDestinationBackBlazeInfoDto x)
        {
            var result = new BackBlazeJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        public static YDJobDestinationInfo ToJobDestinationService(
            this JobDestinationYandexDiskInfoDto x)
        {
            var result = new YDJobDestinationInfo();
            result.AddBaseSettings(x.JobDestinationSettings);
            return result;
        }

        /// <summary>
        /// Builds the desktop view of a folder backup. The masks and folder lists are copied into
        /// new arrays, so later changes to the service lists do not reach the result.
        /// </summary>
        public static FolderBackupInfo ToDesktopData(
            this IFolderBackupInfo folderBackupInfo)
        {
            return new FolderBackupInfo
            {
                ExcludeMask = folderBackupInfo.ExcludeMasks.ToArray(),
                IncludeMask = folderBackupInfo.IncludeMasks.ToArray(),
                FolderInfos = folderBackupInfo.Folders.Select(source => 
                    new FolderInfo
                    { Name = source.Name, Path = source.Path }).ToArray(),
                BackupTypes = folderBackupInfo.BackupTypes
                    .Where(type => type != null)
                    .Select(type => (BackupType)type.BackupType).ToArray(),
                Enabled = folderBackupInfo.Enabled.GetValueOrDefault(true)
            };
        }

        /// <summary>
        /// Creates the default option object for a server type and converts it, giving the client
        /// the defaults for a new job. Unknown server types throw ArgumentOutOfRangeException.
        /// </summary>
        public static BaseBackupOptionsInfo ToDefaultBackupOptionInfo(
            this Tortevik.SqlServerMeta.ServerType serverType)
        {
            IDatabaseBackupOptions databaseBackupOptions;
            switch (serverType)
            {
                case Tortevik.SqlServerMeta.ServerType.Local:
                    databaseBackupOptions = new DatabaseBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.Script:
                    databaseBackupOptions = new ScriptingBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.Azure:
                    databaseBackupOptions = new AzureBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.AmazonRDS:
                    databaseBackupOptions = new AmazonRdsBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.MySql:
                    databaseBackupOptions =
                        new Tortevik.NET.DorneDex.Job.MySql.impl.MySqlBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PhpMyAdmin:
                    databaseBackupOptions = new Tortevik.NET.DorneDex.Job.PhpMySql.Impl
                        .PhpMyAdminBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PostgreSql:
                    databaseBackupOptions = new PostgreSqlBackupOptions();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PostgreSqlLocal:
                    databaseBackupOptions = new LocalPostgreSqlBackupOptions();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("serverType", serverType,
                        string.Format("Server type is not supported. Class: {0}",
                            typeof(Convectors)));
            }

            return databaseBackupOptions.ToDesktopInfo();
        }

        /// <summary>
        /// Maps service option objects to their desktop counterparts by runtime type. The
        /// conditions argument is read only for local SQL Server options. Any unmatched type,
        /// including null, throws InvalidOperationException.
        /// </summary>
        public static BaseBackupOptionsInfo ToDesktopInfo(
            this IDatabaseBackupOptions databaseBackupOptions,
            IDatabaseBackupConditions databaseBackupConditions = null)
        {
            BaseBackupOptionsInfo result;
            switch (databaseBackupOptions)
            {
                case DatabaseBackupOptions databaseBackupOptions1:
                    var localConditions = databaseBackupConditions as DatabaseBackupConditions;
                    // An offline database is reported as ignored only when the conditions are the
                    // local SQL Server kind and OFFLINE is one of their listed states. A null or
                    // different conditions object yields false rather than an exception.
                    bool ignoreDatabases = databaseBackupConditions is DatabaseBackupConditions
                                           && localConditions.DatabaseStateBackupAction.DatabaseStates
                                               .Any(x => x == DatabaseState.OFFLINE);
                    result = new LocalSqlBackupOptionsInfo
                    {
                        CopyOnly = databaseBackupOptions1.CopyOnly.GetValueOrDefault(),
                        EnableCheckSum = databaseBackupOptions1.EnableCheckSum,
                        VerifyAfterBackup = databaseBackupOptions1.VerifyAfterBackup,
                        IgnoreOfflineDatabases = ignoreDatabases,
                        CompressionInfo = databaseBackupOptions1.NativeBackupCompression,
                        BrokenChainBehavior = databaseBackupOptions1.BrokenChainBehavior,
                        BlockSize = databaseBackupOptions1.BlockSize,
                        MaxTransferSize = databaseBackupOptions1.MaxTransferSize,
                        EnableBufferCount = databaseBackupOptions1.EnableBufferCount,
                        BufferCount = databaseBackupOptions1.BufferCount
                    };
                    break;
                case ScriptingBackupOptions scriptingBackupOptions:
                    result = new RemoteSqlBackupOptionsInfo
                    {
                        ScriptUserDefinedTypes =
                            scriptingBackupOptions.ScriptUserDefinedTypes,
                        ScriptSchemas = scriptingBackupOptions.ScriptSchemas,
                        ScriptData = scriptingBackupOptions.ScriptData,
                        ScriptAssemblies = scriptingBackupOptions.ScriptAssemblies,
                        ScriptDatabaseHeader =
                            scriptingBackupOptions.ScriptDatabaseHeader,
                        ScriptTriggers = scriptingBackupOptions.ScriptTriggers,
                        ScriptViews = scriptingBackupOptions.ScriptViews,
                        ScriptTables = scriptingBackupOptions.ScriptTables,
                        ScriptIndexes = scriptingBackupOptions.ScriptIndexes,
                        ScriptRolesAndUsers =
                            scriptingBackupOptions.ScriptRolesAndUsers,
                        ScriptUserDefinedAggregates =
                            scriptingBackupOptions.ScriptUserDefinedAggregates,
                        ScriptUserDefinedFunctionsAndProcedures =
                            scriptingBackupOptions
                                .ScriptUserDefinedFunctionsAndProcedures,
                        ScriptCertificates = scriptingBackupOptions.ScriptCertificates,
                        ScriptCheckConstraints =
                            scriptingBackupOptions.ScriptCheckConstraints,
                        ScriptFullTextCatalogs =
                            scriptingBackupOptions.ScriptFullTextCatalogs,
                        ScriptPermissions = scriptingBackupOptions.ScriptPermissions,
                        ScriptXmlSchemaCollections =
                            scriptingBackupOptions.ScriptXmlSchemaCollections,
                        TargetVersion = scriptingBackupOptions.TargetVersion,
                        TargetEngineType = scriptingBackupOptions.TargetEngineType,
                        IncludeIfNotExists =
                            scriptingBackupOptions.IncludeIfNotExists,
                        ContinueScriptingOnError =
                            scriptingBackupOptions.ContinueScriptingOnError,
                        CreateSnapshot =
                            scriptingBackupOptions.CreateSnapshot
                    };
                    break;
                case AzureBackupOptions azureBackupOptions:
                    result = new AzureSqlBackupOptionsInfo
                    {
                        CreateSnapshot = azureBackupOptions.CreateSnapshot,
                        MakeReadOnly = azureBackupOptions.MakeReadonly
                    };
                    break;
                case AmazonRdsBackupOptions amazonRdsBackupOptions:
                    result = new AmazonRdsSqlBackupOptionsInfo
                    {
                        MakeReadOnly = amazonRdsBackupOptions.MakeReadonly
                    };
                    break;
                case Tortevik.NET.DorneDex.Job.PhpMySql.Impl.PhpMyAdminBackupOptions
                    phpMyAdminBackupOptions:
                    result = new PhpMyAdminBackupOptionsInfo
                    {
                        SqlCompatibility = phpMyAdminBackupOptions.SqlCompatibility,
                        CharSet = phpMyAdminBackupOptions.CharSet,
                        SqlHeaderComment = phpMyAdminBackupOptions.SqlHeaderComment,
                        SqlIncludeComments = phpMyAdminBackupOptions.SqlIncludeComments,
                        SqlAutoIncrement = phpMyAdminBackupOptions.SqlAutoIncrement,
                        SqlBackQuotes = phpMyAdminBackupOptions.SqlBackQuotes,
                        SqlColumns = phpMyAdminBackupOptions.SqlColumns,
                        SqlData = phpMyAdminBackupOptions.SqlData,
                        SqlDates = phpMyAdminBackupOptions.SqlDates,
                        SqlDelayed = phpMyAdminBackupOptions.SqlDelayed,
                        SqlDisableFk = phpMyAdminBackupOptions.SqlDisableFk,
                        SqlDropDatabase = phpMyAdminBackupOptions.SqlDropDatabase,
                        SqlDropTable = phpMyAdminBackupOptions.SqlDropTable,
                        SqlExtended = phpMyAdminBackupOptions.SqlExtended,
                        SqlHexForBlob = phpMyAdminBackupOptions.SqlHexForBlob,
                        SqlIfNotExists = phpMyAdminBackupOptions.SqlIfNotExists,
                        SqlIgnore = phpMyAdminBackupOptions.SqlIgnore,
                        SqlMaxQuerySize = phpMyAdminBackupOptions.SqlMaxQuerySize,
                        SqlProcedureFunction =
                            phpMyAdminBackupOptions.SqlProcedureFunction,
                        SqlStructure = phpMyAdminBackupOptions.SqlStructure,
                        SqlUseTransaction = phpMyAdminBackupOptions.SqlUseTransaction,
                        SqlType = phpMyAdminBackupOptions.SqlType,
                        ServerCompression = phpMyAdminBackupOptions.ServerCompression !=
                                            MySqlCompression.None
                    };
                    break;
                case Tortevik.NET.DorneDex.Job.MySql.impl.MySqlBackupOptions mySqlBackupOptions:
                    result = new MySqlBackupOptionsInfo
                    {
                        SqlType = mySqlBackupOptions.SqlType,
                        SqlCompatibility = mySqlBackupOptions.SQLCompatibility,
                        SqlColumnStatistics = mySqlBackupOptions.SqlColumnStatistics,
                        SqlStructure = mySqlBackupOptions.SqlStructure,
                        SqlColumns = mySqlBackupOptions.SqlColumns,
                        SqlDelayed = mySqlBackupOptions.SqlDelayed,
                        SqlProcedureFunction = mySqlBackupOptions.SqlProcedureFunction,
                        SqlHexForBlob = mySqlBackupOptions.SqlHexForBlob,
                        SqlDisableFk = mySqlBackupOptions.SqlDisableFk,
                        SqlDropDatabase = mySqlBackupOptions.SqlDropDatabase,
                        SqlBackQuotes = mySqlBackupOptions.SqlBackQuotes,
                        SqlIgnore = mySqlBackupOptions.SqlIgnore,
                        SqlExtended = mySqlBackupOptions.SqlExtended,
                        SqlHeaderComment = mySqlBackupOptions.SQLHeaderComment,
                        MaxAllowedPacket = mySqlBackupOptions.MaxAllowedPacket,
                        SqlDropTable = mySqlBackupOptions.SqlDropTable,
                        SqlUseTransaction = mySqlBackupOptions.SqlUseTransaction,
                        NoCreateDatabaseStatement =
                            mySqlBackupOptions.NoCreateDatabaseStatement,
                        SqlIncludeComments = mySqlBackupOptions.SQLIncludeComments,
                        SqlIfNoExists =
                            mySqlBackupOptions.SqlIfNotExists,
                        LockTables = mySqlBackupOptions.LockTables,
                        SqlData = mySqlBackupOptions.SqlData,
                        ExtraCommandLineParameters =
                            mySqlBackupOptions.ExtraCommandLineParameters,
                        PasswordInEnv = mySqlBackupOptions.PasswordInEnv,
                        Events =  mySqlBackupOptions.Events
                    };
                    break;
                case PostgreSqlBackupOptions postgreSqlBackupOptions:
                    result = new PostgreSqlBackupOptionsInfo
                    {
                        Create = postgreSqlBackupOptions.Create,
                        Encoding = postgreSqlBackupOptions.Encoding,
                        Blobs = postgreSqlBackupOptions.Blobs,
                        Clean = postgreSqlBackupOptions.Clean,
                        Data = postgreSqlBackupOptions.DataOnly,
                        IfExists = postgreSqlBackupOptions.IfExists,
                        LockWaitTimeout = postgreSqlBackupOptions.LockWaitTimeout,
                        NoOwner = postgreSqlBackupOptions.NoOwner,
                        NoPrivileges = postgreSqlBackupOptions.NoPrivileges,
                        Oids = postgreSqlBackupOptions.Oids,
                        Schema = postgreSqlBackupOptions.SchemaOnly,
                        CustomArgument = postgreSqlBackupOptions.CustomArguments,
                        FileFormat = postgreSqlBackupOptions.FileFormat
                    };
                    break;
                case LocalPostgreSqlBackupOptions localPostgreSqlBackupOptions:
                    result = new LocalPostgreSqlBackupOptionsInfo
                    {
                        CustomArguments = localPostgreSqlBackupOptions.CustomArguments
                    };
                    break;
                default:
                    throw new InvalidOperationException(string.Format(
                                                            "Backup options is not supported: {0}.",
                                                            databaseBackupOptions?.GetType())
                                                        + string.Format(" Class: {0}",
                                                            typeof(Convectors)));
            }

            return result;
        }

        /// <summary>
        /// Collects job-wide options for the client: file name format, subfolder use, local storage
        /// method, and web log state and address.
        /// </summary>
        public static CommonBackupOptionsInfo
            ExtractCommonBackupOptions(this JobInfoBase jobInfo,
                ServiceContext serviceContext)
        {
            return new CommonBackupOptionsInfo
            {
                BackupFileFormat = jobInfo.OutputFileNameFormat,
                IsBackuptoSubFolder = jobInfo.IsBackupToSubFolders,
                LocalStorageMethod = jobInfo.LocalStorageMethod,
                PublishWebLog = jobInfo.IsPublishWebLog ??
                                serviceContext.ServiceStates.PrinoraLicenseStateManager
                                    .StateObject?.WebLogFeature
                                    .IsActivyByDefault ?? false,
                WebLogUri = WebLogHandler
                    .GetWebLogEndPointForJob(serviceContext, jobInfo.Id)
                    .AbsoluteUri
            };
        }

        /// <summary>
        /// Converts the client compression level to the Xceed level: Ultra to Highest, Fast to
        /// Lowest, Store to None, Normal to Normal. Any other value throws
        /// InvalidEnumArgumentException.
        /// </summary>
        public static Xceed.Compression.CompressionLevel ToServiceData(
            this global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel
                compressionLevel)
        {
            switch (compressionLevel)
            {
                case global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel.NormalUltra:
                    return Xceed.Compression.CompressionLevel.Highest;
                case global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel.NormalFast:
                    return Xceed.Compression.CompressionLevel.Lowest;
                case global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel.Store:
                    return Xceed.Compression.CompressionLevel.None;
                case global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionLevel.NormalNormal:
                    return Xceed.Compression.CompressionLevel.Normal;
                default:
                    throw new InvalidEnumArgumentException(string.Format(
                        "The compression level {0} is not supported.",
                        compressionLevel));
            }
        }

        /// <summary>
        /// Chooses the archive engine from the compression method. Deflate goes to Xceed, and both
        /// LZMA variants go to 7-Zip. Any other method throws InvalidEnumArgumentException.
        /// </summary>
        public static ArchiveEngine ToArchiveEngine(this CompressionMethod compressionMethod)
        {
            ArchiveEngine result;
            switch (compressionMethod)
            {
                case CompressionMethod.Deflate:
                    result = ArchiveEngine.Xceed;
                    break;
                case CompressionMethod.Lzma:
                case CompressionMethod.Lzma2:
                    result = ArchiveEngine.SevenZip;
                    break;
                default:
                    throw new InvalidEnumArgumentException(string.Format(
                        "The compression method {0} is not supported.", compressionMethod));
            }

            return result;
        }
    }
}
