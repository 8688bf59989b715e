/*
 * Builds an XML snapshot of the service's configuration under an Application element, covering the
 * license, service-down alert, advanced log, profile, SQL connections, destinations and jobs.
 * GetStatistic opens one ContextDatabaseHandler and hands it to the profile, connection,
 * destination and job builders, so every database read happens inside that using block. Job nodes
 * are built per job by combining the schedule, destination, script, folder, compression,
 * notification and backup-option helpers. Paths, names and script bodies are reduced to flags,
 * lengths, depths or counts. Most builders catch their own exceptions and attach an Error element
 * in place, so a failing section leaves a marker and the other sections still appear.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Ext;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob.Ext;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Net.Tortevik.DorneDex.Tools;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.Net.DorneDex.Service.State.States.Business;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using DorneDex.Destination.Provider.Data;
using Tortevik.SqlServerMeta.Restore;
using DorneDex.Job.PostgreSql.Business;
using System.Reflection;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Connection;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl.Connection;
using SslMode = DorneDex.Job.PostgreSql.Business.SslMode;
using ScheduleInfo = Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo;
using EmailInfo = Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Statistic
{
    public static partial class StatisticAppDataHelper
    {
        /// <summary>
        /// Wraps a caught exception as an Error element so a failing section leaves a marker in the
        /// tree. The message text comes from GetFullMessage called with 128 and " &gt; ". When a
        /// source is given it becomes a Source attribute. Callers pass a server type or destination
        /// type enum, which XAttribute writes through ToString, so the enum name appears, e.g.
        /// Source="MySqlServer".
        /// </summary>
        private static XNode GetErrorNode(Exception exception, object source = null)
        {
            var em = new XElement("ErrorMessage", exception.GetFullMessage(128, " > "));
            if (source != null)
            {
                return new XElement("Error", new XAttribute("Source", source), em);
            }
            return new XElement("Error", em);
        }

        /// <summary>
        /// Extension on XElement that appends one BackupOption child, with Type set to the option
        /// name and Value to the option value. XAttribute throws ArgumentNullException on a null
        /// value, so null is replaced by an empty string. This matters for the reflection-based
        /// MySQL and phpMyAdmin helpers, where a null string property becomes a null length.
        /// XAttribute writes booleans as lowercase true or false.
        /// </summary>
        private static void AddBackupOption(this XElement parent, string propertyName, object propertyValue)
        {
            parent.Add(new XElement("BackupOption",
                                    new XAttribute("Type", propertyName),
                                    new XAttribute("Value", propertyValue ?? string.Empty)));
        }

        /// <summary>
        /// Entry point that assembles the whole Application element. The handler opened here is
        /// shared by the profile, connection, destination and job builders and is disposed once the
        /// element is built. Sections are added in a fixed order. One without its own try/catch,
        /// such as the license section, stops the remaining sections if it throws, and the outer
        /// catch then appends a single Error element after whatever was already added.
        /// </summary>
        public static XNode GetStatistic(ServiceContext serviceContext)
        {
            using (var contextDbHandler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                var applicationNode = new XElement("Application");
                try
                {
                    // Name comes from the product environment info and Version from the
                    // configuration service. Both are set before any section, so they survive a
                    // later failure.
                    applicationNode.Add(new XAttribute("Name", ProductProvider.EnvironmentInfo.AppName),
                                        new XAttribute("Version", serviceContext.Service.ConfigurationService.GetProductVersion().ToString()));
                    applicationNode.Add(GetLicenseNode(serviceContext));
                    applicationNode.Add(GetEnvironmentNode());
                    applicationNode.Add(GetServiceDownAlertNode(serviceContext));
                    applicationNode.Add(GetAdvancedLogNode(serviceContext));
                    applicationNode.Add(GetProfileNode(contextDbHandler));
                    applicationNode.Add(GetSqlConnectionsNode(contextDbHandler));
                    applicationNode.Add(GetDestinationsNode(contextDbHandler));
                    applicationNode.Add(GetJobsNode(contextDbHandler));
                }
                catch (Exception exception)
                {
                    // The partially filled element is still returned, so the caller gets every
                    // section built before the failure, followed by the Error element.
                    applicationNode.Add(GetErrorNode(exception));
                }
                return applicationNode;
            }
        }

        /// <summary>
        /// Summarises a path without exporting it: whether it is set, its length, whether it starts
        /// with two directory separators, and how many separators it contains. For example, with
        /// '\' as the separator, C:\Data\Backups gives Length 15 and Depth 2. \\server\share\dir
        /// has Length 18 and four separators, is treated as a network path and gets Depth 3.
        /// </summary>
        private static XNode GetPathMeta(string path)
        {
            // Null and empty both produce NoSet true with zero length and depth, so callers need
            // no null check before passing a path.
            if (string.IsNullOrEmpty(path))
            {
                return new XElement("Path",
                                    new XAttribute("NoSet", true),
                                    new XAttribute("Length", 0),
                                    new XAttribute("IsNetworkPath", false),
                                    new XAttribute("Depth", 0)
                    );
            }
            try
            {
                // Concatenating onto string.Empty turns the two separator chars into a
                // two-character prefix string; on Windows this is the \\ that starts a UNC path.
                var isNetworkPath = path.StartsWith(string.Empty + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar);
                // Every separator is counted, including a trailing one, so C:\Data\ has depth 2,
                // just like C:\Data\x.
                var depth = path.Count(c => c == Path.DirectorySeparatorChar);
                if (isNetworkPath)
                {
                    // The leading pair contributes two separators; subtracting one gives the depth
                    // of 3 in the \\server\share\dir example.
                    depth--;
                }
                return new XElement("Path",
                                    new XAttribute("NoSet", false),
                                    new XAttribute("Length", path.Length),
                                    new XAttribute("IsNetworkPath", isNetworkPath),
                                    new XAttribute("Depth", depth)
                    );
            }
            catch (Exception exception)
            {
                return new XElement("Path", GetErrorNode(exception) );
            }
        }

        /// <summary>
        /// Reports the license type and, when one is set, the subscription stop date. A null
        /// license state is replaced by a fresh PrinoraLicenseState with empty account data and new
        /// feature objects, so the element is still produced. In that case Type reflects whatever
        /// LicenseType the new object carries. There is no try/catch here, so an exception
        /// propagates to GetStatistic and stops the later sections.
        /// </summary>
        private static XNode GetLicenseNode(ServiceContext serviceContext)
        {
            var licenseState = serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject;
            if (licenseState == null)
            {
                licenseState = new PrinoraLicenseState();
                licenseState.AccountInfo = new PrinoraAccountInfo { Name = string.Empty, Email = string.Empty, };
                licenseState.DownAlertFeature = new PrinoraDownAlertFeature();
                licenseState.EmailNotificationFeature = new PrinoraDownAlertFeature();
            }
            var licenseStateObject = licenseState;
            var xElement = new XElement("License", new XAttribute("Type", licenseStateObject.LicenseType.ToString()));
            if (licenseStateObject.StopSubscriptionsDate.HasValue)
            {
                // The nullable date is boxed as a DateTime, which XAttribute writes in XML
                // date-time format.
                xElement.Add(new XAttribute("Subscription", licenseStateObject.StopSubscriptionsDate));
            }
            return xElement;
        }

        /// <summary>
        /// Emits IsUsed from the agent settings state. A null state object yields false through the
        /// null-conditional and ?? chain, and an exception while reading the state becomes an Error
        /// child.
        /// </summary>
        private static XNode GetServiceDownAlertNode(ServiceContext serviceContext)
        {
            var xElement = new XElement("ServiceDownAlert");
            try
            {
                xElement.Add(new XAttribute("IsUsed", serviceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsActiveDownAlert ?? false));
            }
            catch (Exception e)
            {
                xElement.Add(GetErrorNode(e));
            }
            return xElement;
        }

        /// <summary>
        /// Reads whether the advanced logger's configuration is enabled. On failure the AdvancedLog
        /// element carries an Error child instead of the IsUsed attribute.
        /// </summary>
        private static XNode GetAdvancedLogNode(ServiceContext serviceContext)
        {
            try
            {
                return new XElement("AdvancedLog", new XAttribute("IsUsed", serviceContext.Loggers.PrinoraAdvancedLogger.IsConfigurationEnabled));
            }
            catch (Exception exception)
            {
                return new XElement("AdvancedLog", GetErrorNode(exception) );
            }
        }

        /// <summary>
        /// Loads the agent profile through the shared handler and reports only the shape of its
        /// working directory via GetPathMeta, never the path text. A null or empty working
        /// directory still produces a Path element with NoSet true.
        /// </summary>
        private static XNode GetProfileNode(ContextDatabaseHandler contextDbHandler)
        {
            try
            {
                var meta = GetPathMeta(contextDbHandler.Profile.LoadAgentProfile().WorkingDir);
                return new XElement("Profile", meta);
            }
            catch (Exception exception)
            {
                return new XElement("Profile", GetErrorNode(exception));
            }
        }

        /// <summary>
        /// Lists each stored job credential as a SqlConnection element with its Oid, its server
        /// type and one server-specific settings child. Errors are caught at three levels: around
        /// the whole load, around each credential, and around each server-type branch. A branch
        /// failure adds an Error element, with Source set to the server type, directly to
        /// SqlConnections. The credential's own node is still appended after it, just without the
        /// settings child.
        /// </summary>
        private static XNode GetSqlConnectionsNode(ContextDatabaseHandler contextDbHandler)
        {
            var sqlConnectionsNode = new XElement("SqlConnections");
            try
            {
                // A failure while loading the list, rather than in one entry, reaches the
                // outermost catch and leaves SqlConnections with only an Error element.
                foreach (var jobCredentials in contextDbHandler.ClientContent.LoadAllJobCredentialsInfo(false, null))
                {
                    var node = new XElement("SqlConnection");
                    try
                    {
                        // A null entry is recorded as IsNull rather than skipped, so the number of
                        // SqlConnection elements matches the number of entries the loader
                        // returned.
                        if (jobCredentials == null)
                        {
                            node.Add(new XAttribute("IsNull", true));
                            sqlConnectionsNode.Add(node);
                            continue;
                        }
                        node.Add(new XAttribute("Oid", jobCredentials.Oid));
                        node.Add(new XAttribute("ServerType", jobCredentials.ServerType));
                        switch (jobCredentials.ServerType)
                        {
                            // For a local SQL Server, IntegratedSecurity comes from the extracted
                            // connection info. If that info is not a DatabaseConnectionInfo, the
                            // attribute defaults to true.
                            case Tortevik.SqlServerMeta.ServerType.LocalSqlServer:
                                try
                                {
                                    jobCredentials.ExtractExt(out _, out var tempDatabaseConnectionInfo);
                                    node.Add(
                                             new XElement("LocalSqlConnectionSettings",
                                                          new XAttribute("IntegratedSecurity",
                                                                         (tempDatabaseConnectionInfo as DatabaseConnectionInfo)?.IntegratedSecurity ?? true)
                                                 )
                                        );
                                }
                                catch (Exception exception)
                                {
                                    sqlConnectionsNode.Add(GetErrorNode(exception, jobCredentials.ServerType));
                                }
                                break;
                            // Azure, remote SQL Server and phpMyAdmin connections only record an
                            // empty settings element of their kind; no fields are read for them.
                            case Tortevik.SqlServerMeta.ServerType.AzureSqlServer:
                                try
                                {
                                    node.Add(new XElement("AzureSqlConnectionSettings"));
                                }
                                catch (Exception exception)
                                {
                                    sqlConnectionsNode.Add(GetErrorNode(exception, jobCredentials.ServerType));
                                }
                                break;
                            case Tortevik.SqlServerMeta.ServerType.RemoteSqlServer:
                                try
                                {
                                    node.Add(new XElement("RemoteSqlConnectionSettings"));
                                }
                                catch (Exception exception)
                                {
                                    sqlConnectionsNode.Add(GetErrorNode(exception, jobCredentials.ServerType));
                                }
                                break;
                            // UseSsh is taken from a MySqlConnectionInfo and falls back to false
                            // when the extracted info is null or of another type.
                            case Tortevik.SqlServerMeta.ServerType.MySqlServer:
                                try
                                {
                                    jobCredentials.ExtractExt(out _, out var tempDatabaseConnectionInfo);
                                    node.Add(
                                             new XElement("MySqlConnectionSettings",
                                                          new XAttribute("UseSsh",
                                                                         ((tempDatabaseConnectionInfo as MySqlConnectionInfo)?.UseSsh ?? false))
                                                 )
                                        );
                                }
                                catch (Exception exception)
                                {
                                    sqlConnectionsNode.Add(GetErrorNode(exception, jobCredentials.ServerType));
                                }
                                break;
                            case Tortevik.SqlServerMeta.ServerType.PhpMyAdminServer:
                                try
                                {
                                    node.Add(new XElement("PhpMyAdminConnectionSettings"));
                                }
                                catch (Exception exception)
                                {
                                    sqlConnectionsNode.Add(GetErrorNode(exception, jobCredentials.ServerType));
                                }
                                break;
                            // SslMode falls back to SslMode.Disable when the extracted info is not
                            // a PostgreSqlConnectionInfo; the enum is written by name.
                            case Tortevik.SqlServerMeta.ServerType.PostgreSql:
                                try
                                {
                                    jobCredentials.ExtractExt(out _, out var tempDatabaseConnectionInfo);
                                    node.Add(
                                             new XElement("PostgreSqlConnectionSettings",
                                                          new XAttribute("SslMode",
                                                                         ((tempDatabaseConnectionInfo as PostgreSqlConnectionInfo)?.SslMode ?? SslMode.Disable))
                                                 )
                                        );
                                }
                                catch (Exception exception)
                                {
                                    sqlConnectionsNode.Add(GetErrorNode(exception, jobCredentials.ServerType));
                                }
                                break;
                            // A server type without its own branch still gets a child that repeats
                            // the server type, so it appears in the output.
                            default:
                                try
                                {
                                    node.Add(new XElement("UnknownConnectionSettings", new XAttribute("ServerType", jobCredentials.ServerType)));
                                }
                                catch (Exception exception)
                                {
                                    sqlConnectionsNode.Add(GetErrorNode(exception, jobCredentials.ServerType));
                                }
                                break;
                        }
                        sqlConnectionsNode.Add(node);
                    }
                    catch (Exception exception)
                    {
                        sqlConnectionsNode.Add(GetErrorNode(exception));
                    }
                }
            }
            catch (Exception exception)
            {
                sqlConnectionsNode.Add(GetErrorNode(exception));
            }
            return sqlConnectionsNode;
        }
        /// <summary>
        /// Emits one Destination element per stored destination with its type and Oid. FTP, Amazon
        /// S3 and S3-compatible destinations also get an AdvancedSettings child read from the
        /// deserialized configuration; other types get only Type and Oid. Access info and names are
        /// passed to the deserializer, but only the listed settings attributes are written.
        /// </summary>
        private static XNode GetDestinationsNode(ContextDatabaseHandler contextDbHandler)
        {
            var destinationsNode = new XElement("Destinations");
            try
            {
                // Each destination has its own try/catch, so one unreadable configuration costs
                // only its own entry.
                foreach (var destinationDataInfo in contextDbHandler.Jobs.LoadAllDestination())
                {
                    // The stored numeric type is narrowed to ushort before the cast, so the enum
                    // is matched on that 16-bit value.
                    var type = (DestinationType)(ushort)destinationDataInfo.DestinationType;
                    var destinationNode = new XElement("Destination");
                    // Type is computed before the inner try so the catch can pass it as the Error
                    // source. On failure the partly built Destination element is discarded and
                    // only the Error element is added.
                    destinationNode.Add(new XAttribute("Type", type));
                    try
                    {
                        destinationNode.Add(new XAttribute("Oid", destinationDataInfo.Oid));
                        switch (type)
                        {
                            case DestinationType.Ftp:
                                using (var serializer = new XDataSerializer(true))
                                {
                                    // ReadDestination rebuilds the configuration from the stored
                                    // fields. If the result is not an FtpConfiguration, the
                                    // pattern fails and no AdvancedSettings child is added.
                                    if (serializer.ReadDestination(
                                                destinationDataInfo.DestinationType, destinationDataInfo.DestinationId,
                                                destinationDataInfo.DestinationName, destinationDataInfo.DestinationVersion,
                                                destinationDataInfo.DestinationSettings, destinationDataInfo.AccessInfo) is FtpConfiguration
                                            ftpConfiguration)
                                    {
                                        // Only connection-tuning flags and algorithm choices are
                                        // exported. A null SshHostKeyAlgorithm is reported as DSS
                                        // and a null HostKeyAlgorithms as an empty string, so
                                        // neither attribute receives null.
                                        destinationNode.Add(new XElement("AdvancedSettings",
                                                                         new XAttribute("Protocol", ftpConfiguration.Protocol),
                                                                         new XAttribute("ConnectPassiveLater",
                                                                                        ftpConfiguration.FtpSettings.ConnectPassiveLater),
                                                                         new XAttribute("DisableInvalidPassiveAddressWorkaround",
                                                                                        ftpConfiguration.FtpSettings.DisableInvalidPassiveModeAddressWorkaround),
                                                                         new XAttribute("EnableControlConnectionFlushing",
                                                                                        ftpConfiguration.FtpSettings.EnableControlConnectionFlushing),
                                                                         new XAttribute("PauseBeforeUploadClose", ftpConfiguration.FtpSettings.PauseBeforeUploadClose),
                                                                         new XAttribute("SshHostKeyAlgorithm",
                                                                                        ftpConfiguration.FtpSettings.SshHostKeyAlgorithm.GetValueOrDefault(Rebex.Net.SshHostKeyAlgorithm.DSS)),
                                                                         new XAttribute("HostKeyAlgorithms", ftpConfiguration.FtpSettings.HostKeyAlgorithms ?? string.Empty),
                                                                         new XAttribute("UseLargeBuffers", ftpConfiguration.FtpSettings.UseLargeBuffers)));
                                    }
                                }
                                break;
                            case DestinationType.AmazonS3:
                                using (var serializer = new XDataSerializer(true))
                                {
                                    if (serializer.ReadDestination(
                                                destinationDataInfo.DestinationType, destinationDataInfo.DestinationId,
                                                destinationDataInfo.DestinationName, destinationDataInfo.DestinationVersion,
                                                destinationDataInfo.DestinationSettings, destinationDataInfo.AccessInfo) is S3Configuration
                                            s3Configuration)
                                    {
                                        // A null region, storage class or encryption method is
                                        // written as an empty string, since XAttribute rejects
                                        // null values.
                                        destinationNode.Add(new XElement("AdvancedSettings",
                                                                         new XAttribute("Region", s3Configuration.Region ?? string.Empty),
                                                                         new XAttribute("StorageClass", s3Configuration.StorageClass ?? string.Empty),
                                                                         new XAttribute("ServerSideEncryption", s3Configuration.ServerSideEncryptionMethod ?? string.Empty)));
                                    }
                                }
                                break;
                            case DestinationType.S3Compatible:
                                using (var serializer = new XDataSerializer(true))
                                {
                                    if (serializer.ReadDestination(
                                                destinationDataInfo.DestinationType, destinationDataInfo.DestinationId,
                                                destinationDataInfo.DestinationName, destinationDataInfo.DestinationVersion,
                                                destinationDataInfo.DestinationSettings, destinationDataInfo.AccessInfo) is S3CompatibleConfiguration
                                            s3Configuration)
                                    {
                                        // S3-compatible destinations report only the preset type.
                                        destinationNode.Add(new XElement("AdvancedSettings",
                                                                         new XAttribute("Preset", s3Configuration.PresetType)));
                                    }
                                }
                                break;
                        }
                        destinationsNode.Add(destinationNode);
                    }
                    catch (Exception exception)
                    {
                        destinationsNode.Add(GetErrorNode(exception, type));
                    }
                }
            }
            catch (Exception exception)
            {
                destinationsNode.Add(GetErrorNode(exception));
            }
            return destinationsNode;
        }

        /// <summary>
        /// Describes how a backup job uses each of its destinations: emergency flag, matching
        /// destination Oid, retention for full and incremental backups in whole minutes, and the
        /// backup types sent there. Each entry is matched to its destination by DestinationId using
        /// First, which throws InvalidOperationException when there is no match. That exception
        /// lands in the single outer catch, so the Error element follows the entries processed so
        /// far and later entries are not listed.
        /// </summary>
        private static XNode GetJobDestinationsNode(JobDataInfo jobInfo)
        {
            var destinationsNode = new XElement("JobDestinations");
            try
            {
                // Entries are written in JobDestinations order, and each iteration opens its own
                // deserializer, which is disposed at the end of that iteration.
                foreach (var jobDesintation in jobInfo.JobDestinations)
                {
                    var destination =
                        jobInfo.Destinations.First(info => info.DestinationId == jobDesintation.DestinationId);
                    var destinationNode = new XElement("JobDestination");
                    using (var serializer = new XDataSerializer(true))
                    {
                        // Every job destination configuration is deserialized as
                        // S3JobDestinationInfo whatever the destination's kind. The emergency
                        // flag, retention and backup types are all read from that object.
                        var amazonS3JobDestinationInfo = serializer.Load<S3JobDestinationInfo>(jobDesintation.Configuration);
                        destinationNode.Add(new XAttribute("IsEmergency", amazonS3JobDestinationInfo.JobDestinationType == global::PRINORA.Channel.Contract.DataContract.Destination.JobDestinationType.Emergency));
                        destinationNode.Add(new XAttribute("Oid", destination.Oid));
                        // Retention is truncated to whole minutes: a TimeSpan of 7 days gives
                        // 10080, and a null time span gives 0 through GetValueOrDefault.
                        destinationNode.Add(new XAttribute("FullAutoDelete", (int)amazonS3JobDestinationInfo.KeepInfo.GetTimeSpan().GetValueOrDefault().TotalMinutes));
                        destinationNode.Add(new XAttribute("IncAutoDelete", (int)amazonS3JobDestinationInfo.IncKeepInfo.GetTimeSpan().GetValueOrDefault().TotalMinutes));
                        var backupTypesNode = new XElement("BackupTypes");
                        foreach (var backupObjectType in amazonS3JobDestinationInfo.BackupTypes)
                        {
                            // Only the types present in the list are emitted, each with IsUsed
                            // true. The numeric BackupType is cast to the SqlServerMeta enum so
                            // that its name is written.
                            backupTypesNode.Add(new XElement("BackupType", new XAttribute("Type", (Tortevik.SqlServerMeta.BackupType)backupObjectType.BackupType),
                                                             new XAttribute("IsUsed", true)));
                        }
                        destinationNode.Add(backupTypesNode);
                        // Both sides are compared as ushort, matching the narrowing used in
                        // GetDestinationsNode.
                        if ((ushort)destination.DestinationType == (ushort)DestinationType.AmazonS3)
                        {
                            var awsFolderNode = new XElement("AmazonS3Setting");
                            // A null MaxConcurrentUploads is written as the literal text null. The
                            // AmazonS3Setting element is added to the JobDestinations element
                            // itself, just before the JobDestination element built in the same
                            // iteration.
                            awsFolderNode.Add(new XAttribute("MaxConcurrentUploads", amazonS3JobDestinationInfo.MaxConcurrentUploads?.ToString() ?? "null"));
                            destinationsNode.Add(awsFolderNode);
                        }
                    }
                    destinationsNode.Add(destinationNode);
                }
            }
            catch (Exception exception)
            {
                destinationsNode.Add(GetErrorNode(exception));
            }
            return destinationsNode;
        }

        /// <summary>
        /// Reports whether the job is scheduled, which of the full, differential and log backup
        /// points are enabled, whether business-hour limits exist, and which weekdays are selected.
        /// When ToJobInfo yields no ScheduleInfo of the expected type, the element is replaced by
        /// one carrying only IsUsed false.
        /// </summary>
        private static XNode GetScheduleSettingNode(JobDataInfo jobDataInfo)
        {
            var scheduleSettingsNode = new XElement("ScheduleSettings");
            try
            {
                // ToJobInfo is called separately in each job section, so an exception from it is
                // handled by that section's own catch where one exists.
                var scheduleInfo = jobDataInfo.ToJobInfo().ScheduleInfo as ScheduleInfo;
                if (scheduleInfo != null)
                {
                    scheduleSettingsNode.Add(new XAttribute("IsUsed", jobDataInfo.IsScheduled));
                    scheduleSettingsNode.Add(new XElement("Points",
                                                          new XElement("Point", new XAttribute("Type", "Full"), new XAttribute("IsUsed", scheduleInfo.FullBackupOptions.Enabled)),
                                                          new XElement("Point", new XAttribute("Type", "Diff"), new XAttribute("IsUsed", scheduleInfo.DiffBackupOptions.Enabled)),
                                                          new XElement("Point", new XAttribute("Type", "Log"), new XAttribute("IsUsed", scheduleInfo.LogTranBackupOptions.Enabled))
                        ));
                    // RunBetween only says whether any daily business time entry exists; the times
                    // themselves are not exported.
                    scheduleSettingsNode.Add(new XElement("RunBetween",
                                                          new XAttribute("IsUsed", scheduleInfo.DailyBulinessTime.Any())
                        ));

                    var runOnNode = new XElement("RunOn");
                    // Only the days present in BusinessDays are listed, each with IsUsed true; a
                    // day that is not selected has no element.
                    foreach (BusinessDay businessDay in scheduleInfo.BusinessDays)
                    {
                        runOnNode.Add(new XElement("DayOfWeek", new XAttribute("Name", businessDay.DayOfWeek),
                                                   new XAttribute("IsUsed", true)));
                    }

                    scheduleSettingsNode.Add(runOnNode);
                }
                else
                {
                    scheduleSettingsNode = new XElement("ScheduleSettings",
                                                        new XAttribute("IsUsed", false));
                }
            }
            catch (Exception exception)
            {
                // The Error element goes onto whatever has been built so far, so a failure part
                // way through keeps the attributes and children added before it.
                scheduleSettingsNode.Add(GetErrorNode(exception));
            }
            return scheduleSettingsNode;
        }

        /// <summary>
        /// Builds the Notifications element from the job's email settings. If EmailInfo is not the
        /// concrete EmailInfo type, the element stays empty.
        /// </summary>
        private static XNode GetNotificationNode(JobDataInfo jobDataInfo)
        {
            var notificationsSettingsNode = new XElement("Notifications");
            try
            {
                var xJobInfo = jobDataInfo.ToJobInfo();
                var emailInfo = xJobInfo.EmailInfo as EmailInfo;
                if (emailInfo != null)
                {
                    // SendOnSuccess and SendOnFailed are true when the corresponding mail has a
                    // non-empty AddressTo, so only the presence of an address is exported.
                    // DoNotSendDiff is true when SuccessBackupTypes contains an entry whose
                    // ObjectType equals the Diff backup type, and DoNotSendTranLog does the same
                    // for TranLog.
                    notificationsSettingsNode.Add(new XElement("EmailNotification",
                                                               new XAttribute("IsUsed", xJobInfo.EmailInfo.Enabled),
                                                               new XAttribute("Type", emailInfo.EmailAdvancedSetting.EmailType),
                                                               new XAttribute("SendOnSuccess", !string.IsNullOrEmpty(emailInfo.SuccessMail.AddressTo)),
                                                               new XAttribute("SendOnFailed", !string.IsNullOrEmpty(emailInfo.FailureMail.AddressTo)),
                                                               new XAttribute("DoNotSendDiff", emailInfo.SuccessBackupTypes.Any(type => type.ObjectType == (int)Tortevik.SqlServerMeta.BackupType.Diff)),
                                                                new XAttribute("DoNotSendTranLog", emailInfo.SuccessBackupTypes.Any(type => type.ObjectType == (int)Tortevik.SqlServerMeta.BackupType.TranLog))
                                                        ));
                }
            }
            catch (Exception exception)
            {
                notificationsSettingsNode.Add(GetErrorNode(exception));
            }
            return notificationsSettingsNode;
        }

        /// <summary>
        /// Lists the custom scripts run before and after the job without their content: for each
        /// script its event, script type, total text length and backup types. IsEnabled is written
        /// with bool.ToString, so it reads True or False, unlike the lowercase booleans XAttribute
        /// writes elsewhere. It reads null when JobScripts is null.
        /// </summary>
        private static XNode GetScriptsNode(JobDataInfo jobDataInfo)
        {
            var notificationsSettingsNode = new XElement("CustomScripts");
            try
            {
                var jobInfo = jobDataInfo.ToJobInfo();
                var enabled = jobInfo.JobScripts?.Enabled;
                notificationsSettingsNode.Add(new XAttribute("IsEnabled", enabled?.ToString() ?? "null"));
                // HasValue can only hold when JobScripts is not null, so the script lists below
                // can be read.
                if (enabled.HasValue)
                {
                    // After entries are paired with the key After and Before entries with Before,
                    // then joined with Union. Union yields the After scripts first and drops any
                    // pair equal to one it has already yielded.
                    foreach (var keyValuePair in jobInfo.JobScripts.ScriptsAfter.Select(entry => new KeyValuePair<string, IScriptEntry>("After", entry))
                                                        .Union(jobInfo.JobScripts.ScriptsBefore.Select(entry => new KeyValuePair<string, IScriptEntry>("Before", entry))))
                    {
                        // Len joins the script's text lines with no separator and takes the
                        // character count. Lines ab and cde give 5, and null text gives 0.
                        var scriptNode = new XElement("CustomScript",
                                          new XAttribute("Event", keyValuePair.Key),
                                          new XAttribute("Type", keyValuePair.Value.CommandScript.ScriptType),
                                          new XAttribute("Len", string.Join("", (keyValuePair.Value.CommandScript.Text?.ToArray() ?? new string[] { }) ).Length),
                                          new XElement("BackupTypes",
                                                       from BackupTypeInfo in keyValuePair.Value.BackupTypes
                                                       select new XElement("BackupType", new XAttribute("Type", (Tortevik.SqlServerMeta.BackupType)BackupTypeInfo.BackupType),
                                                                           new XAttribute("IsUsed", true))));
                        notificationsSettingsNode.Add(scriptNode);
                    }
                }
            }
            catch (Exception exception)
            {
                notificationsSettingsNode.Add(GetErrorNode(exception));
            }
            return notificationsSettingsNode;
        }

        /// <summary>
        /// Reports whether folder backup is actually enabled, as decided by ActualEnabled, and how
        /// many folders are configured. An exception yields a FolderBackup element holding only an
        /// Error.
        /// </summary>
        private static XNode GetFolderBackupNode(JobDataInfo jobDataInfo)
        {
            try
            {
                var xJobInfo = jobDataInfo.ToJobInfo();


                return new XElement("FolderBackup",
                                    new XAttribute("IsUsed", xJobInfo.FolderBackupInfo.ActualEnabled()),
                                    new XAttribute("FolderCount", xJobInfo.FolderBackupInfo.Folders.Count)
                    );
            }
            catch (Exception exception)
            {
                return new XElement("FolderBackup", GetErrorNode(exception));
            }
        }

        /// <summary>
        /// Reports compression and encryption settings, with the command line options reduced to
        /// their length and a null MaxFileSize reported as its default value. It has no try/catch,
        /// so a failure here propagates to GetBackupJobNode. That catch then skips the notification
        /// and backup option sections.
        /// </summary>
        private static XNode GetCompressionNode(JobDataInfo jobDataInfo)
        {
            var xJobInfo = jobDataInfo.ToJobInfo();

            return new XElement("Compression",
                                new XAttribute("IsUsed", xJobInfo.CompressionInfo.IsCompressionEnabled),
                                new XAttribute("Engine", xJobInfo.CompressionInfo.Engine),
                                new XAttribute("Method", xJobInfo.CompressionInfo.Method),
                                new XAttribute("Priority", xJobInfo.CompressionInfo.Priority),
                                new XAttribute("Level", xJobInfo.CompressionInfo.CompressionLevel),
                                new XAttribute("CoommandLineOptionLength", xJobInfo.CompressionInfo.CommandLineOptions?.Length ?? 0),
                                new XAttribute("MaxFileSize", xJobInfo.CompressionInfo.MaxFileSize.GetValueOrDefault()),
                                new XAttribute("IsEncryptionUsed", xJobInfo.CompressionInfo.IsEncryptionEnabled)
                );
        }

        /// <summary>
        /// Adds checksum, verify, copy-only and native compression flags for a local SQL Server
        /// job. The chained as-casts turn any null or differently typed part into null, so nothing
        /// is added unless the options are DatabaseBackupOptions.
        /// </summary>
        internal static void AddSqlBackupOptions(XElement backupOptionNode, JobInfo jobInfo)
        {
            if (((jobInfo.DatabaseBackupInfo as DatabaseBackupInfo)?.BackupOptions as DatabaseBackupOptions) is DatabaseBackupOptions databaseBackupOptions)
            {
                backupOptionNode.AddBackupOption("IsEnableCheckSum", databaseBackupOptions.EnableCheckSum);
                backupOptionNode.AddBackupOption("VerifyAfterBackup", databaseBackupOptions.VerifyAfterBackup);
                backupOptionNode.AddBackupOption("CopyOnly", databaseBackupOptions.CopyOnly);
                backupOptionNode.AddBackupOption("NativeBackupCompression", databaseBackupOptions.NativeBackupCompression);
            }
        }

        /// <summary>
        /// Azure counterpart: adds the snapshot and read-only flags, but only when the options are
        /// AzureBackupOptions.
        /// </summary>
        internal static void AddSqlBackupOptionsAzure(XElement backupOptionNode, JobInfo jobInfo)
        {
            if (((jobInfo.DatabaseBackupInfo as DatabaseBackupInfo)?.BackupOptions as AzureBackupOptions) is AzureBackupOptions databaseBackupOptions)
            {
                backupOptionNode.AddBackupOption("CreateSnapshot", databaseBackupOptions.CreateSnapshot);
                backupOptionNode.AddBackupOption("MakeReadonly", databaseBackupOptions.MakeReadonly);
            }
        }

        /// <summary>
        /// Amazon RDS counterpart: adds only the read-only flag, under the same type check.
        /// </summary>
        internal static void AddSqlBackupOptions_Amazon_Rds(XElement backupOptionNode, JobInfo jobInfo)
        {
            if (((jobInfo.DatabaseBackupInfo as DatabaseBackupInfo)?.BackupOptions as AmazonRdsBackupOptions) is AmazonRdsBackupOptions databaseBackupOptions)
            {
                backupOptionNode.AddBackupOption("MakeReadonly", databaseBackupOptions.MakeReadonly);
            }
        }

        /// <summary>
        /// Exports each public property of MySqlBackupOptions by reflection, so the output follows
        /// the class's property list. String properties are replaced by their length: text such as
        /// "abc" is written as 3, and a null string becomes an empty Value through AddBackupOption.
        /// Other values are written as XAttribute formats them.
        /// </summary>
        internal static void AddSqlBackupOptionsMySql(XElement backupOptionNode, MySqlJobInfo mySqlJobInfo)
        {
            if (((mySqlJobInfo as IJobInfo)?.DatabaseBackupInfo?.BackupOptions as MySqlBackupOptions) is MySqlBackupOptions mySqlBackupOptions)
            {
                foreach (var property in mySqlBackupOptions.GetType().GetProperties())
                {
                    var propertyValue = property.GetValue(mySqlBackupOptions);
                    // Only the declared property type is checked, so a string-typed property gets
                    // its length and every other property keeps its raw value.
                    if (property.PropertyType == typeof(string))
                    {
                        propertyValue = propertyValue?.ToString().Length;
                    }
                    backupOptionNode.AddBackupOption(property.Name, propertyValue);
                }
            }
        }

        /// <summary>
        /// Same reflection walk as the MySQL helper, applied to PhpMyAdminBackupOptions.
        /// </summary>
        internal static void AddSqlBackupOptionsPhpMyAdmin(XElement backupOptionNode, PhpMyAdminJobInfo mySqlJobInfo)
        {
            if (((mySqlJobInfo as IJobInfo)?.DatabaseBackupInfo?.BackupOptions as PhpMyAdminBackupOptions) is PhpMyAdminBackupOptions mySqlBackupOptions)
            {
                foreach (var property in mySqlBackupOptions.GetType().GetProperties())
                {
                    var propertyValue = property.GetValue(mySqlBackupOptions);
                    if (property.PropertyType == typeof(string))
                    {
                        propertyValue = propertyValue?.ToString().Length;
                    }
                    backupOptionNode.AddBackupOption(property.Name, propertyValue);
                }
            }
        }

        /// <summary>
        /// Writes only the Oid of the credentials the job refers to. When the lookup returns null,
        /// Oid is empty and NotFoundJobCredentials is true. The handler is passed by ref but is not
        /// reassigned here.
        /// </summary>
        private static XNode GetSqlConnectionNode(JobDataInfo jobDataInfo, ref ContextDatabaseHandler contextDbHandler)
        {
            try
            {
                // The lookup goes through the shared handler by the job's JobCredentialsId. The
                // resulting Oid lets a job be matched to an entry listed by GetSqlConnectionsNode.
                var jobCredentialsInfo = contextDbHandler.ClientContent.LoadJobCredentialsInfo(jobDataInfo.JobCredentialsId);
                if (jobCredentialsInfo == null)
                {
                    return new XElement("SqlConnection", new XAttribute("Oid", string.Empty), new XAttribute("NotFoundJobCredentials", true));
                }
                return new XElement("SqlConnection", new XAttribute("Oid", jobCredentialsInfo.Oid));
            }
            catch (Exception e)
            {
                return new XElement("SqlConnection", GetErrorNode(e));
            }

        }

        /// <summary>
        /// Adds three general options, then dispatches on the runtime type of the job info to the
        /// matching helper. For plain JobInfo the server type picks the helper. Remote SQL Server
        /// adds nothing, and an unlisted server type adds an UnexpectedServerType marker, as does a
        /// job info of an unmatched type.
        /// </summary>
        internal static XNode GetBackupOptionsNode(JobDataInfo jobDataInfo)
        {
            var backupOptionNode = new XElement("BackupOptions");
            try
            {
                var jobInfo = jobDataInfo.ToJobInfo();
                // These options are written before the type-specific ones, so they survive an
                // exception thrown inside a type helper.
                AddBackupOption(backupOptionNode, "IsBackupToSubFolders", jobInfo.IsBackupToSubFolders);
                AddBackupOption(backupOptionNode, "IsPublishWebLog", jobInfo.IsPublishWebLog);
                AddBackupOption(backupOptionNode, "LocalStorageMethod", jobInfo.LocalStorageMethod);
                // Switch cases are tested top to bottom and the compiler rejects a case hidden by
                // an earlier one. If the phpMyAdmin or MySQL job info types derive from the types
                // listed after them, their cases must stay first.
                switch (jobInfo)
                {
                    case PhpMyAdminJobInfo mpmJobInfo:
                        AddSqlBackupOptionsPhpMyAdmin(backupOptionNode, mpmJobInfo);
                        break;
                    case MySqlJobInfo mmJobInfo:
                        AddSqlBackupOptionsMySql(backupOptionNode, mmJobInfo);
                        break;
                    case JobInfo j2JobInfo:
                        if (jobDataInfo.ServerType == Tortevik.SqlServerMeta.ServerType.LocalSqlServer)
                        {
                            AddSqlBackupOptions(backupOptionNode, j2JobInfo);
                        }
                        else if (jobDataInfo.ServerType == Tortevik.SqlServerMeta.ServerType.RemoteSqlServer)
                        {
                        }
                        else if (jobDataInfo.ServerType == Tortevik.SqlServerMeta.ServerType.AzureSqlServer)
                        {
                            AddSqlBackupOptionsAzure(backupOptionNode, j2JobInfo);
                        }
                        else if (jobDataInfo.ServerType == Tortevik.SqlServerMeta.ServerType.AmazonRdsSqlServer)
                        {
                            AddSqlBackupOptions_Amazon_Rds(backupOptionNode, j2JobInfo);
                        }
                        else
                        {
                            backupOptionNode.Add(new XElement("UnexpectedServerType"));
                        }
                        break;
                    default:
                        backupOptionNode.Add(new XElement("UnexpectedServerType"));
                        break;
                }
            }
            catch (Exception e)
            {
                backupOptionNode.Add(GetErrorNode(e));
            }
            return backupOptionNode;
        }

        /// <summary>
        /// Assembles one backup job: type, Oid, then the connection, schedule, destinations,
        /// scripts, folder backup, compression, notification and backup option sections, in that
        /// order. Most sections catch their own errors. An exception that escapes one of them stops
        /// the remaining sections, and the catch appends an Error element after those already
        /// added.
        /// </summary>
        private static XNode GetBackupJobNode(JobDataInfo jobInfo, ref ContextDatabaseHandler contextDbHandler)
        {
            var jobNode = new XElement("Job");
            try
            {
                jobNode.Add(new XAttribute("Type", "Backup"));
                jobNode.Add(new XAttribute("Oid", jobInfo.Oid));
                jobNode.Add(GetSqlConnectionNode(jobInfo, ref contextDbHandler));
                jobNode.Add(GetScheduleSettingNode(jobInfo));
                jobNode.Add(GetJobDestinationsNode(jobInfo));
                jobNode.Add(GetScriptsNode(jobInfo));
                jobNode.Add(GetFolderBackupNode(jobInfo));
                jobNode.Add(GetCompressionNode(jobInfo));
                jobNode.Add(GetNotificationNode(jobInfo));
                jobNode.Add(GetBackupOptionsNode(jobInfo));
            }
            catch (Exception e)
            {
                jobNode.Add(GetErrorNode(e));
            }
            return jobNode;
        }

        /// <summary>
        /// Describes a restore job: its connection, the first destination's Oid and path shape,
        /// each database's name lengths and restore point, the restore job type with one
        /// type-specific option, web log use and notifications. RestoreJobInfo is deserialized from
        /// the stored JobInfo text, falling back to an empty instance when that text is null or
        /// empty.
        /// </summary>
        private static XNode GetRestoreJobNode(JobDataInfo jobDataInfo, ref ContextDatabaseHandler contextDbHandler)
        {
            var jobNode = new XElement("Job");
            try
            {
                using (var serializer = new XDataSerializer(true))
                {
                    // The empty fallback has an empty RetoreJobInfos list, so the database loop
                    // below produces an empty Databases element.
                    var restoreJobInfo = !string.IsNullOrEmpty(jobDataInfo.JobInfo) ? serializer.Load<RestoreJobInfo>(jobDataInfo.JobInfo) : new RestoreJobInfo() { RetoreJobInfos = new List<IRestoreJobItemInfo>() };

                    jobNode.Add(new XAttribute("Type", "Restore"));
                    jobNode.Add(new XAttribute("Oid", jobDataInfo.Oid));
                    jobNode.Add(GetSqlConnectionNode(jobDataInfo, ref contextDbHandler));
                    var jobInfo = jobDataInfo.ToJobInfo();
                    // Only the first destination is reported. Its Oid comes from a fresh lookup by
                    // configuration Id. The path comes from the FolderConfiguration when the
                    // configuration is one, otherwise from the job destination info.
                    if (jobInfo.Destinations.Any())
                    {
                        var destination = jobInfo.Destinations.First();

                        var destinationInfo = contextDbHandler.Destinations.LoadDestinationDataInfo(destination.Configuration.Id);
                        // GetPathMeta reduces the path to length, depth and flags, so the path
                        // text is not exported.
                        jobNode.Add(new XElement("Destination", new XAttribute("Oid", destinationInfo.Oid),GetPathMeta((destination.Configuration as FolderConfiguration)?.Path ?? destination.JobDestinationInfo.Path)));
                    }


                    var databasesNode = new XElement("Databases");
                    foreach (var restoreJobInfo2 in restoreJobInfo.RetoreJobInfos)
                    {
                        // Names are reduced to lengths, with a null name counting as 0. Point is
                        // Last when IsLast returns true, otherwise TimeStamp.
                        databasesNode.Add(new XElement("Database",
                                                      new XAttribute("SourceNameLength", restoreJobInfo2.ObjectName?.Length ?? 0),
                                                      new XAttribute("DestinationNameLength", restoreJobInfo2.RenameTo?.Length ?? 0),
                                                      new XAttribute("Point", restoreJobInfo2.IsLast() ? "Last" : "TimeStamp"),
                                                      new XAttribute("IsUseRenaming", restoreJobInfo2.UseRenaming())));
                    }
                    jobNode.Add(databasesNode);

                    jobNode.Add(new XAttribute("RestoreJobType", restoreJobInfo.RestoreJobOptions.RestoreJobType));
                    // When the type is LogShipping, the element gets ScheduleRestoreOptions with
                    // KeepFilesLocal; every other type gets LogShippingOptions with the
                    // LogShippingType value.
                    if (restoreJobInfo.RestoreJobOptions.RestoreJobType == RestoreJobType.LogShipping)
                    {
                        jobNode.Add(new XElement("ScheduleRestoreOptions",
                                                 new XAttribute("KeepFilesLocal", restoreJobInfo.RestoreJobOptions.RestoreJobScheduleOptions.KeepFilesLocal)));
                    }
                    else
                    {
                        jobNode.Add(new XElement("LogShippingOptions",
                                                 new XAttribute("LogShippingType", restoreJobInfo.RestoreJobOptions.RestoreJobLogShippingOptions.LogShippingType)));
                    }

                    // A null IsPublishWebLog is reported as false.
                    jobNode.Add(new XElement("WebLog", new XAttribute("IsUse", restoreJobInfo.IsPublishWebLog.GetValueOrDefault())));
                    jobNode.Add(GetNotificationNode(jobDataInfo));
                }
            }
            catch (Exception e)
            {
                jobNode.Add(GetErrorNode(e));
            }
            return jobNode;
        }

        /// <summary>
        /// Loads the stored jobs and emits a node for each backup or restore job. Unknown and
        /// Maintenance jobs produce nothing. A job type outside the listed cases throws
        /// InvalidOperationException. The outer catch turns that into one Error element, so jobs
        /// after it are not listed.
        /// </summary>
        private static XNode GetJobsNode(ContextDatabaseHandler contextDbHandler)
        {
            var jobsNode = new XElement("Jobs");
            try
            {
                foreach (var jobInfo in contextDbHandler.Jobs.LoadJobsData(true, true))
                {
                    // Jobs with no serialized info get an EmptyJobInfo marker with their stored
                    // JobType before the type switch, so neither job builder receives empty text.
                    if (string.IsNullOrEmpty(jobInfo.JobInfo))
                    {
                        jobsNode.Add(new XElement("EmptyJobInfo", new XAttribute("JobType", jobInfo.JobType)));
                        continue;
                    }
                    switch ((JobType)jobInfo.JobType)
                    {
                        case JobType.Unknown:
                            break;
                        case JobType.Maintenance:
                            break;
                        case JobType.Backup:
                            jobsNode.Add(GetBackupJobNode(jobInfo, ref contextDbHandler));
                            break;
                        case JobType.Restore:
                            jobsNode.Add(GetRestoreJobNode(jobInfo, ref contextDbHandler));

                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                }
            }
            catch (Exception e)
            {
                jobsNode.Add(GetErrorNode(e));
            }
            return jobsNode;
        }

    }
}
