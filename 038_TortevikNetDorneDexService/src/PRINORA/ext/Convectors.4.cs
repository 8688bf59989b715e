namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
    using System.ComponentModel;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using global::PRINORA.Channel.Contract.DataContract;
    using global::Net.Tortevik.DorneDex.Job.Business.Base;
    using global::Net.Tortevik.DorneDex.Job.Business.Common.Archive;
    using global::Net.Tortevik.DorneDex.Messages.Data.Job;

    using global::DorneDex.Job.PostgreSql.Impl;
    using global::DorneDex.Job.PostgreSql.Impl.Local;

    using global::Net.Tortevik.DorneDex.Job.Business.Interface;

    using global::Net.Tortevik.DorneDex.Job.Business.Common.Email;
    using global::Net.Tortevik.DorneDex.Job.Business.Common.Job;
    using Tortevik.NET.DorneDex.Job.MySql.impl;
    using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
    using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
    using Tortevik.NET.DorneDex.Job.PhpMySql.Impl.Connection;
    using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;
    using Tortevik.NET.DorneDex.Job.Sql.Impl;
    using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;

    using BackupOption = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption;
    using BaseBackupOptionsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.BaseBackupOptionsInfo;
    using Compression = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
    using CompressionMethod = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionMethod;
    using CompressionPriority = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.CompressionPriority;
    using DataBackupInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DataBackupInfo;
    using DatabaseBackupInfo = Tortevik.NET.DorneDex.Job.Sql.Impl.DatabaseBackupInfo;
    using DbInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo;
    using Email = global::PRINORA.Channel.Contract.DataContract.JobInfo.Email;
    using EmailAdvancedSettingsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailAdvancedSettingsInfo;
    using EmailInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailInfo;
    using EncryptionMethod = global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionMethod;

    using MySql = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql;
    using MySqlBackupOptionsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.MySql.MySqlBackupOptionsInfo;
    using PhpMyAdmin = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin;
    using PhpMyAdminBackupOptionsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PhpMyAdmin.PhpMyAdminBackupOptionsInfo;
    using PostgreSql = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
    using PostgreSqlBackupOptionsInfo = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql.PostgreSqlBackupOptionsInfo;
    using Sql = global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;

    /// <summary>
    /// PRINORA entity convector.
    /// </summary>
    public static partial class Convectors
    {
        /// <summary>
        /// The to service archive method.
        /// </summary>
        /// <param name="archiveMethod">
        /// The archive method.
        /// </param>
        /// <returns>
        /// <see cref="ArchiveMethod"/>
        /// </returns>
        /// <exception cref="InvalidEnumArgumentException"></exception>
        public static ArchiveMethod ToServiceArchiveMethod(this CompressionMethod archiveMethod)
        {
            switch (archiveMethod)
            {
                // Both Zip and XceedZip map to the same archive method; the engine that tells them
                // apart is chosen separately by ToArchiveEngine.
                case CompressionMethod.Zip:
                case CompressionMethod.XceedZip:
                    return ArchiveMethod.Zip;
                case CompressionMethod.SevenZip:
                    return ArchiveMethod.SevenZip;
            }

            // Any other value, including an undefined number cast to the enum, ends here.
            throw new InvalidEnumArgumentException(string.Format("The compression method {0} is not supported", archiveMethod));
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="compressionPriority">
        /// The compression priority.
        /// </param>
        /// <returns>
        /// <see cref="global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority"/>
        /// </returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority ToServiceData(this CompressionPriority compressionPriority)
        {
            // Every supported priority maps to the member of the same name; adding a priority to
            // the contract requires a case here, otherwise conversion throws.
            switch (compressionPriority)
            {
                case CompressionPriority.Ultra:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.Ultra;
                case CompressionPriority.VeryHigh:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.VeryHigh;
                case CompressionPriority.High:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.High;
                case CompressionPriority.Normal:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.Normal;
                case CompressionPriority.Low:
                    return global::Net.Tortevik.DorneDex.Job.Business.Common.Archive.CompressionPriority.Low;
            }

            throw new InvalidOperationException(string.Format("The compression priority {0} is not suppoted.", compressionPriority));
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="encryptionMethod">
        /// The encryption method.
        /// </param>
        /// <returns>
        /// <see cref="Xceed.Zip.EncryptionMethod"/>
        /// </returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static Xceed.Zip.EncryptionMethod ToServiceData(this EncryptionMethod encryptionMethod)
        {
            // Only AES 128 and AES 256 are mapped; every other value throws, even when encryption
            // is disabled, because the method is converted unconditionally during compression
            // mapping.
            switch (encryptionMethod)
            {
                case EncryptionMethod.Aes128:
                    return Xceed.Zip.EncryptionMethod.AES128;
                case EncryptionMethod.Aes256:
                    return Xceed.Zip.EncryptionMethod.AES256;
                default:
                    throw new InvalidOperationException(string.Format("The encryption method {0} is not supported.", encryptionMethod));
            }
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="compressionInfo">
        /// The compression info.
        /// </param>
        /// <returns>
        /// <see cref="Tortevik.NET.DorneDex.Job.Sql.Impl.CompressionInfo"/>
        /// </returns>
        public static Tortevik.NET.DorneDex.Job.Sql.Impl.CompressionInfo ToServiceData(this Compression.CompressionInfo compressionInfo)
        {
            // Every member is converted eagerly, so an unsupported method, priority or encryption
            // value makes the whole compression mapping throw.
            var options = new Tortevik.NET.DorneDex.Job.Sql.Impl.CompressionInfo
            {
                Password = compressionInfo.Password,

                CompressionLevel = compressionInfo.CompressionLevel.ToServiceData(),
                Method = compressionInfo.CompressionMethod.ToServiceArchiveMethod(),
                Engine = compressionInfo.CompressionMethod.ToArchiveEngine(),
                Priority = compressionInfo.CompressionPriority.ToServiceData(),
                EncryptionMethod = compressionInfo.EncryptionMethod.ToServiceData(),
                IsEncryptionEnabled = compressionInfo.IsEncryptionEnabled,
                IsCompressionEnabled = compressionInfo.Enabled,
                CommandLineOptions = compressionInfo.CommandLine,
                MaxFileSize = compressionInfo.MaxFileSize
            };

            return options;
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="databaseBackupInfo">
        /// The database backup info.
        /// </param>
        /// <param name="backupOptionsInfo">
        /// The backup options info.
        /// </param>
        /// <returns>
        /// <see cref="IDatabaseBackupInfo"/>
        /// </returns>
        /// <exception cref="InvalidOperationException">The backup options info is not register.</exception>
        public static IDatabaseBackupInfo ToServiceData(this DataBackupInfo databaseBackupInfo, BackupOption.BaseBackupOptionsInfo backupOptionsInfo)
        {
            // Shared setup for every engine branch below: it copies the database names, the
            // all-non-system flag and the exclude list onto the new info and returns the same
            // instance so each branch can continue with it.
            Func <IDatabaseBackupInfo, IDatabaseBackupInfo> initDatabaseBackupInfo = info =>
            {
                // DataBases must not be null here; only the names are carried over, so a duplicate
                // name in the source stays a duplicate.
                info.Databases = databaseBackupInfo.DataBases.Select(info0 => info0.Name).ToArray();
                info.AllNonSystemDatabases = databaseBackupInfo.AllNonSystemDatabases;
                // A null exclude list becomes an empty string before splitting, so the result is
                // never null; with no commas it holds one entry, and an empty source yields a
                // one-element array containing an empty entry rather than an empty array. Entries
                // are not trimmed, so "a, b" gives "a" and " b".
                info.ExcludeDatabases = (databaseBackupInfo.ExcludeDatabases ?? string.Empty).Split(',');
                return info;
            };

            // Type patterns are tested in order, so a more derived options type must appear before
            // any base type it inherits from, or the base case would capture it.
            switch (backupOptionsInfo)
            {
                case Sql.LocalSqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new DatabaseBackupInfo());
                    sqlInfo.BackupOptions = new DatabaseBackupOptions
                        {
                            CopyOnly = backupOptions.CopyOnly,
                            VerifyAfterBackup = backupOptions.VerifyAfterBackup,
                            EnableCheckSum = backupOptions.EnableCheckSum,
                            NativeBackupCompression = backupOptions.CompressionInfo,
                            BrokenChainBehavior = backupOptions.BrokenChainBehavior,
                            BlockSize = backupOptions.BlockSize,
                            MaxTransferSize = backupOptions.MaxTransferSize,
                            EnableBufferCount = backupOptions.EnableBufferCount,
                            BufferCount = backupOptions.BufferCount > 0 ? backupOptions.BufferCount : 50 //// Set default value
                        };

                    // With offline databases ignored, a database whose state is in the list below
                    // is matched by the skip rule, and databases whose recovery model does not
                    // support the backup are skipped instead of failing the job.
                    if (backupOptions.IgnoreOfflineDatabases)
                    {
                        sqlInfo.DatabaseBackupConditions = new DatabaseBackupConditions
                        {
                            DatabaseStateBackupAction = new DatabaseStateBackupAction
                                {
                                    DatabaseStates =
                                        new ObservableCollection<DatabaseState>(
                                            new List<DatabaseState>
                                                {
                                                    DatabaseState.Online, DatabaseState.Emergency, DatabaseState.CopyingOrConverting, DatabaseState.EmergencyReadOnly, DatabaseState.EmergencyUserAccess, DatabaseState.Standby, DatabaseState.RestoringOnline
                                                }),
                                    BackupCommand = ObjectBackupCommand.Skip
                                },
                            RecoveryModelNotSupportedBackupCommand = ObjectBackupCommand.Skip
                        };
                    }
                    else
                    {
                        // Without that option no state filter is installed and databases with an
                        // unsupported recovery model are still sent to backup.
                        sqlInfo.DatabaseBackupConditions = new DatabaseBackupConditions
                        {
                            RecoveryModelNotSupportedBackupCommand = ObjectBackupCommand.Backup
                        };
                    }

                    return sqlInfo;
                }

                case BackupOption.Sql.RemoteSqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new DatabaseBackupInfo());
                    sqlInfo.BackupOptions = new ScriptingBackupOptions
                        {
                            VerifyAfterBackup = true,
                            ScriptAssemblies = backupOptions.ScriptAssemblies,
                            ScriptData = backupOptions.ScriptData,
                            ScriptDatabaseHeader = backupOptions.ScriptDatabaseHeader,
                            ScriptIndexes = backupOptions.ScriptIndexes,
                            ScriptRolesAndUsers = backupOptions.ScriptRolesAndUsers,
                            ScriptSchemas = backupOptions.ScriptSchemas,
                            ScriptTables = backupOptions.ScriptTables,
                            ScriptTriggers = backupOptions.ScriptTriggers,
                            ScriptUserDefinedAggregates = backupOptions.ScriptUserDefinedAggregates,
                            ScriptUserDefinedFunctionsAndProcedures = backupOptions.ScriptUserDefinedFunctionsAndProcedures,
                            ScriptUserDefinedTypes = backupOptions.ScriptUserDefinedTypes,
                            ScriptViews = backupOptions.ScriptViews,
                            ScriptCertificates = backupOptions.ScriptCertificates,
                            ScriptCheckConstraints = backupOptions.ScriptCheckConstraints,
                            ScriptPermissions = backupOptions.ScriptPermissions,
                            ScriptFullTextCatalogs = backupOptions.ScriptFullTextCatalogs,
                            ScriptXmlSchemaCollections = backupOptions.ScriptXmlSchemaCollections,
                            ScriptingType = ScriptingType.Normal,
                            IncludeIfNotExists = backupOptions.IncludeIfNotExists,
                            ContinueScriptingOnError = backupOptions.ContinueScriptingOnError,
                            TargetVersion = backupOptions.TargetVersion,
                            TargetEngineType = backupOptions.TargetEngineType, 
                            CreateSnapshot = backupOptions.CreateSnapshot
                        };

                    return sqlInfo;
                }

                case BackupOption.Sql.AzureSqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new DatabaseBackupInfo());
                    sqlInfo.BackupOptions = new AzureBackupOptions { MakeReadonly = backupOptions.MakeReadOnly, CreateSnapshot = backupOptions.CreateSnapshot };
                    return sqlInfo;
                }

                case BackupOption.Sql.AmazonRdsSqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new DatabaseBackupInfo());
                    sqlInfo.BackupOptions = new AmazonRdsBackupOptions { MakeReadonly = backupOptions.MakeReadOnly };
                    return sqlInfo;
                }

                case MySql.MySqlBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new MySqlDatabaseBackupInfo());
                    sqlInfo.BackupOptions = new MySqlBackupOptions
                    {
                        SqlColumnStatistics = backupOptions.SqlColumnStatistics,
                        ExtraCommandLineParameters = backupOptions.ExtraCommandLineParameters,
                        LockTables = backupOptions.LockTables,
                        SqlType = backupOptions.SqlType,
                        SqlDropDatabase = backupOptions.SqlDropDatabase,
                        SqlExtended = backupOptions.SqlExtended,
                        SqlStructure = backupOptions.SqlStructure,
                        SqlDelayed = backupOptions.SqlDelayed,
                        SqlProcedureFunction = backupOptions.SqlProcedureFunction,
                        SqlHexForBlob = backupOptions.SqlHexForBlob,
                        SqlData = backupOptions.SqlData,
                        SQLHeaderComment = backupOptions.SqlHeaderComment,
                        SqlDisableFk = backupOptions.SqlDisableFk,
                        SqlColumns = backupOptions.SqlColumns,
                        SQLIncludeComments = backupOptions.SqlIncludeComments,
                        SqlUseTransaction = backupOptions.SqlUseTransaction,
                        SqlBackQuotes = backupOptions.SqlBackQuotes,
                        SqlIfNotExists = backupOptions.SqlIfNoExists,
                        SqlIgnore = backupOptions.SqlIgnore,
                        SqlDropTable = backupOptions.SqlDropTable,
                        SQLCompatibility = (ExportOptions.SqlCompatibility)backupOptions.SqlCompatibility,
                        MaxAllowedPacket = backupOptions.MaxAllowedPacket,
                        NoCreateDatabaseStatement = backupOptions.NoCreateDatabaseStatement,
                        PasswordInEnv = backupOptions.PasswordInEnv,
                        Events = backupOptions.Events
                    };

                    return sqlInfo;
                }

                case PhpMyAdminBackupOptionsInfo backupOptions:
                {
                    var sqlInfo = initDatabaseBackupInfo(new PhpMyAdminDatabaseBackupInfo());
                    sqlInfo.BackupOptions = new PhpMyAdminBackupOptions
                    {
                        SqlIgnore = backupOptions.SqlIgnore,
                        SqlAutoIncrement = backupOptions.SqlAutoIncrement,
                        SqlExtended = backupOptions.SqlExtended,
                        SqlDates = backupOptions.SqlDates,
                        SqlStructure = backupOptions.SqlStructure,
                        SqlDropTable = backupOptions.SqlDropTable,
                        CharSet = backupOptions.CharSet,
                        SqlDropDatabase = backupOptions.SqlDropDatabase,
                        SqlDelayed = backupOptions.SqlDelayed,
                        SqlProcedureFunction = backupOptions.SqlProcedureFunction,
                        SqlColumns = backupOptions.SqlColumns,
                        SqlHexForBlob = backupOptions.SqlHexForBlob,
                        SqlMaxQuerySize = backupOptions.SqlMaxQuerySize,
                        SqlCompatibility = (ExportOptions.SqlCompatibility)backupOptions.SqlCompatibility,
                        SqlHeaderComment = backupOptions.SqlHeaderComment,
                        SqlDisableFk = backupOptions.SqlDisableFk,
                        SqlIncludeComments = backupOptions.SqlIncludeComments,
                        SqlUseTransaction = backupOptions.SqlUseTransaction,
                        SqlBackQuotes = backupOptions.SqlBackQuotes,
                        SqlIfNotExists = backupOptions.SqlIfNotExists,
                        SqlData = backupOptions.SqlData,
                        SqlType = backupOptions.SqlType,
                        ServerCompression = backupOptions.ServerCompression ? ServerCompression.On : ServerCompression.Off
                    };

                    return sqlInfo;
                }

                case PostgreSqlBackupOptionsInfo backupOptions:
                {
                    var postgreSqlInfo = initDatabaseBackupInfo(new PostgreSqlDatabaseBackupInfo());
                    postgreSqlInfo.BackupOptions = new PostgreSqlBackupOptions
                    {
                        Encoding = backupOptions.Encoding,
                        Create = backupOptions.Create,
                        CustomArguments = backupOptions.CustomArgument,
                        Blobs = backupOptions.Blobs,
                        NoPrivileges = backupOptions.NoPrivileges,
                        DataOnly = backupOptions.Data,
                        SchemaOnly = backupOptions.Schema,
                        Oids = backupOptions.Oids,
                        LockWaitTimeout = backupOptions.LockWaitTimeout,
                        Clean = backupOptions.Clean,
                        NoOwner = backupOptions.NoOwner,
                        IfExists = backupOptions.IfExists,
                        FileFormat = backupOptions.FileFormat
                    };

                    return postgreSqlInfo;
                }

                case PostgreSql.LocalPostgreSqlBackupOptionsInfo backupOptions:
                {
                    // Local PostgreSQL jobs take only custom arguments; all other PostgreSQL
                    // options keep the target's defaults.
                    var postgreSqlInfo = initDatabaseBackupInfo(new LocalPostgreSqlDatabaseBackupInfo());
                    postgreSqlInfo.BackupOptions = new LocalPostgreSqlBackupOptions
                    {
                        CustomArguments = backupOptions.CustomArguments
                    };

                    return postgreSqlInfo;
                }

                // A null options object also lands here, since no type pattern matches null; the
                // message then shows an empty type name.
                default:
                    throw new InvalidOperationException(
                        $"Backup options info is not supported: {backupOptionsInfo?.GetType()}." +
                        $" Class: {typeof(Convectors)}.");
            }
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="emailInfo">
        /// The email info.
        /// </param>
        /// <returns>
        /// <see cref="global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo"/>
        /// </returns>
        public static global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo ToServiceData(this Email.EmailInfo emailInfo)
        {
            // The success and failure recipients are copied as given, without splitting or
            // validation.
            var serviceData = new global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo
            {
                Enabled = emailInfo.Enabled,
                SuccessMail = new SmtpInfo
                {
                    AddressTo = emailInfo.Success
                },

                FailureMail = new SmtpInfo
                {
                    AddressTo = emailInfo.Failure
                },
                
                FailureBackupTypes = emailInfo.BackupTypes?.ToSqlBackupType() ?? new ObservableCollection<IDbBackupType>(Enum.GetValues(typeof(JobBackupType)).Cast<JobBackupType>().Select(p => new DbSqlBackupType(p))),
                JobRunsTooLongAlertSettings = emailInfo.JobRunsTooLongAlert?.ToServiceData()
            };

            // Success backup types are left at the target's own default when the incoming list is
            // null; unlike failure types, no all-types fallback is applied here.
            if (emailInfo.SuccessBackupTypes != null)
            {
                serviceData.SuccessBackupTypes = new ObservableCollection<IDbBackupType>(emailInfo.SuccessBackupTypes.ToServiceData());
            }

            var emailSettings = emailInfo.EmailAdvancedSettingsInfo;
            // Advanced mail settings are optional; when absent the target keeps whatever its
            // constructor sets.
            if (emailSettings != null)
            {
                serviceData.EmailAdvancedSetting = new EmailAdvancedSettings
                {
                    Password = emailSettings.Password,
                    UserName = emailSettings.UserName,
                    EnableSsl = emailSettings.EnableSsl,
                    FromEmail = emailSettings.FromEmail,
                    PortMailServer = emailSettings.PortMailServer,
                    SmtpMailServer = emailSettings.SmtpMailServer,
                    IsActiveAuth = emailSettings.IsActiveAuth,
                    EmailType = emailSettings.EmailType
                };
            }

            return serviceData;
        }

        /// <summary>
        /// The to services data.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// <see cref="IJobRunsTooLongAlertSettings"/>
        /// </returns>
        public static IJobRunsTooLongAlertSettings ToServiceData(this Email.JobRunsTooLongAlertInfo value)
        {
            // Timeout is passed through without range checks; its unit is whatever the contract
            // uses.
            return new JobRunsTooLongAlertSettings
                       {
                           Enabled = value.IsEnabled,
                           Timeout = value.Timeout
                       };
        }

        /// <summary>
        /// The to service data.
        /// </summary>
        /// <param name="backupTypes">
        /// The backup types.
        /// </param>
        /// <returns>
        /// <see cref="IEnumerable{T}"/>
        /// </returns>
        private static IEnumerable<IDbBackupType> ToServiceData(this BackupType[] backupTypes)
        {
            // This is an iterator, so nothing is mapped until the result is enumerated; a null
            // array only throws at that point, which is why the caller checks for null before
            // wrapping it.
            foreach (var p in backupTypes)
            {
                // Values that match no case are dropped silently, so an unknown backup type
                // produces no entry and no error.
                switch (p)
                {
                    // A full backup type also turns on its FNp counterpart, so one incoming FN
                    // setting yields two service entries; callers that count results should expect
                    // more items than inputs.
                    case BackupType.FN:
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.FN);
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.FNp);
                        break;
                    case BackupType.DF:
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.DF);
                        break;
                    // Transaction log types expand the same way: TR yields both TR and TRp.
                    case BackupType.TR:
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.TR);
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.TRp);
                        break;
                    case BackupType.IN:
                        yield return new DbSqlBackupType(global::Net.Tortevik.DorneDex.Job.Business.Common.Job.SqlBackupType.IN);
                        break;
                }
            }
        }

        /// <summary>
        /// The to sql backup type.
        /// </summary>
        /// <param name="backupItems">
        /// The backup items.
        /// </param>
        /// <returns>
        /// <see cref="ICollection{T}"/>
        /// </returns>
        public static ICollection<IDbBackupType> ToSqlBackupType(this BackupTypes backupItems)
        {
            // Order of the result follows the checks below, not the order of the flags; no flags
            // set gives an empty list, which differs from the all-types fallback used when the
            // object itself is null.
            var failureBackupTypes = new List<IDbBackupType>();

            if (backupItems.Diff)
            {
                failureBackupTypes.Add(new DbSqlBackupType(JobBackupType.Diff));
            }

            if (backupItems.Full)
            {
                failureBackupTypes.Add(new DbSqlBackupType(JobBackupType.Full));
            }

            if (backupItems.Tran)
            {
                failureBackupTypes.Add(new DbSqlBackupType(JobBackupType.Trans));
            }

            if (backupItems.Inc)
            {
                failureBackupTypes.Add(new DbSqlBackupType(JobBackupType.Inc));
            }

            return failureBackupTypes;
        }
    }
}
