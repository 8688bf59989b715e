/*
 * Converts account data between three shapes: local definitions, the web client's account content
 * DTOs and its Prinora account DTOs. Outbound methods (ToWebData, ToWebPrinoraData,
 * ToWebDorneDexData) copy local version, registration, settings and connection data into request
 * objects, attaching the caller's XML system info and, where asked, a session id. Inbound
 * ToLocalData overloads copy server replies back and recurse through nested agent info, profiles,
 * private labels, features, event log types and release data. In replies, nested objects and
 * arrays that are null stay null instead of being converted. Logging happens only in the first
 * ToVersion, and the Prinora registration conversion also calls OS signature, signing and app
 * stage helpers.
 */
using System;
using System.Linq;
using System.Xml;
using Net.Tortevik.PRINORA.Defs.Def;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.OS;
using NLog;
using LocalContent = Net.Tortevik.DorneDex.Defs.AccountContent;
using LocalModel = Net.Tortevik.DorneDex.Defs.Model;
using PlanLog = Net.Tortevik.DorneDex.Log.Plan;
using WebContent = Net.Tortevik.DorneDex.Web.Client.AccountContent;
using WebPrinora = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;

namespace Tortevik.Net.DorneDex.Service.Account.Content.Ext
{
    internal static class AccountContentExt
    {
        /// <summary>
        /// This is a property, not a field, so every access calls GetCurrentClassLogger again;
        /// ToVersion reads it once into a local.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds a System.Version from the four parts and uses defaultRevisionVersion only when
        /// the server sent no revision. For example, 2, 1, 0 with a null revision and default 5
        /// gives 2.1.0.5. A negative part makes the Version constructor throw
        /// ArgumentOutOfRangeException, which is logged and rethrown with its stack trace kept.
        /// </summary>
        public static Version ToVersion(
            this WebContent.AppVersionDataInfo value,
            int defaultRevisionVersion)
        {
            var log = Log;

            // The arguments are logged before the try block, so only failures from the Version
            // constructor reach the error log below.
            log.Debug($"{nameof(ToVersion)}. Begin. MajorVersion: \"{value.MajorVersion}\"; MinorVersion: \"{value.MinorVersion}\"; PatchVersion: \"{value.PatchVersion}\"; RevisionVersion: \"{value.RevisionVersion}\"; DefaultRevisionVersion: \"{defaultRevisionVersion}\"");

            Version result;

            try
            {
                result = new Version(
                    value.MajorVersion,
                    value.MinorVersion,
                    value.PatchVersion,
                    value.RevisionVersion ?? defaultRevisionVersion);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(ToVersion));

                throw;
            }

            log.Debug($"{nameof(ToVersion)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// Copies all four version parts, including revision, and attaches the given system info
        /// XML.
        /// </summary>
        public static WebPrinora.AgentVersion ToWebPrinoraData(this LocalContent.AgentVersion value, XmlElement systemInfo)
        {
            var result = new WebPrinora.AgentVersion
            {
                MajorVersion = value.MajorVersion,
                MinorVersion = value.MinorVersion,
                PatchVersion = value.PatchVersion,
                RevisionVersion = value.RevisionVersion,
                SystemInfo = systemInfo
            };

            return result;
        }

        /// <summary>
        /// Carries only major, minor and patch with the session id. ToWebDorneDexData is the variant
        /// that also sets revision and application type.
        /// </summary>
        public static WebContent.AgentVersion ToWebData(this LocalContent.AgentVersion value, XmlElement systemInfo, Guid sessionId)
        {
            // SessionId here is a non-nullable Guid, unlike the Guid? taken by ToWebDorneDexData.
            var result = new WebContent.AgentVersion
            {
                MajorVersion = value.MajorVersion,
                MinorVersion = value.MinorVersion,
                PatchVersion = value.PatchVersion,
                SystemInfo = systemInfo,
                SessionId = sessionId
            };

            return result;
        }

        /// <summary>
        /// ApplicationType is cast numerically from the local enum to the web enum, so both enums
        /// must keep matching underlying values. AgentVersion is converted without a null check,
        /// unlike the nested objects in the inbound methods.
        /// </summary>
        public static WebPrinora.AgentRegistrationInfo ToWebPrinoraData(this LocalContent.AgentRegistrationInfo value, XmlElement systemInfo)
        {
            // Read once, so that OsSignature and the AccessToken signed with AgentKey are built
            // from the same value.
            var osSignature = OsUtils.GetOsSignature();

            // Stage always comes from the Prinora application type, whatever value.ApplicationType
            // holds.
            var result = new WebPrinora.AgentRegistrationInfo
            {
                AgentVersion = value.AgentVersion.ToWebPrinoraData(systemInfo),
                ApplicationType = (WebContent.ApplicationType)value.ApplicationType,
                AgentName = value.AgentName,
                AccessToken = Cryptography.Sign(value.AgentKey, osSignature),
                AgentKey = value.AgentKey,
                OsSignature = osSignature,
                Stage = (WebPrinora.PrinoraApplicationStage)AboutApp.GetAppStage(ApplicationType.Prinora)
            };

            return result;
        }

        /// <summary>
        /// Only AllowMonitoring and CheckTimeout are carried over to the log-side plan.
        /// </summary>
        public static PlanLog.PlanInfo ToLocalData(this WebContent.PlanInfo planInfo)
        {
            var result = new PlanLog.PlanInfo
            {
                AllowMonitoring = planInfo.AllowMonitoring,
                CheckTimeout = planInfo.CheckTimeout
            };

            return result;
        }

        /// <summary>
        /// The nested private label and profile are converted only when present and otherwise stay
        /// null.
        /// </summary>
        public static LocalContent.AgentInfo ToLocalData(this WebContent.AgentInfo value)
        {
            var result = new LocalContent.AgentInfo
            {
                AccountName = value.AccountName,
                AgentId = value.AgentId,
                AgentKey = value.AgentKey,
                AgentName = value.AgentName,
                IsActive = value.IsActive,
                PrivateLabel = value.PrivateLabel?.ToLocalData(),
                Profile = value.Profile?.ToLocalData()
            };

            return result;
        }

        /// <summary>
        /// Same field mapping as the account content overload, but it calls the Prinora overloads
        /// for the private label and profile.
        /// </summary>
        public static LocalContent.AgentInfo ToLocalData(this WebPrinora.AgentInfo value)
        {
            var result = new LocalContent.AgentInfo
            {
                AccountName = value.AccountName,
                AgentId = value.AgentId,
                AgentKey = value.AgentKey,
                AgentName = value.AgentName,
                IsActive = value.IsActive,
                PrivateLabel = value.PrivateLabel?.ToLocalData(),
                Profile = value.Profile?.ToLocalData()
            };

            return result;
        }

        /// <summary>
        /// Only SiteHome is carried over; the account content overload below does the same.
        /// </summary>
        public static LocalModel.PrivateLabelInfo ToLocalData(this WebPrinora.PrivateLabelInfo value)
        {
            var result = new LocalModel.PrivateLabelInfo
            {
                SiteHome = value.SiteHome
            };

            return result;
        }

        public static LocalModel.PrivateLabelInfo ToLocalData(this WebContent.PrivateLabelInfo value)
        {
            var result = new LocalModel.PrivateLabelInfo
            {
                SiteHome = value.SiteHome
            };

            return result;
        }

        /// <summary>
        /// Unlike the account content overload below, this one sets none of the monitoring,
        /// silent-mode or backup-job flags, so they keep their default values on the local profile.
        /// </summary>
        public static LocalContent.AgentProfile ToLocalData(this WebPrinora.AgentProfile value)
        {
            var result = new LocalContent.AgentProfile
            {
                AgentId = value.AgentId,
                EventLogEntryTypes = value.EventLogEntryTypes?.Select(x => x.ToLocalData()).ToArray(),
                Features = value.Features?.Select(x => x.ToLocalPrinoraData()).ToArray(),
                Version = value.Version,
                WorkingDir = value.WorkingDir
            };

            return result;
        }

        public static LocalContent.AgentProfile ToLocalData(this WebContent.AgentProfile value)
        {
            // Monitoring flags come from the nested plan, and a missing plan gives false for both.
            // Any nonzero CheckTimeout turns the connection flag on: 30 gives true, while 0 or no
            // plan gives false.
            var result = new LocalContent.AgentProfile
            {
                AgentId = value.AgentId,
                EventLogEntryTypes = value.EventLogEntryTypes?.Select(x => x.ToLocalData()).ToArray(),
                Features = value.Features?.Select(x => x.ToLocalData()).ToArray(),
                Version = value.Version,
                WorkingDir = value.WorkingDir,
                IsActiveMonitoring = value.Plan?.AllowMonitoring == true,
                IsActiveMonitoringConnection = (value.Plan?.CheckTimeout ?? 0) != 0,
                WriteLogsInSilentMode = value.WriteLogsInSilentMode,
                CollectDataOnlyForDatabasesFromBackupJobs = value.CollectDataOnlyForDatabasesFromBackupJobs
            };

            return result;
        }

        /// <summary>
        /// This is a numeric cast, so the underlying value is kept. A web value with no matching
        /// local member passes through as an unnamed number instead of failing.
        /// </summary>
        public static LocalModel.WinEventLogEntryType ToLocalData(this WebPrinora.WinEventLogEntryType value)
        {
            return (LocalModel.WinEventLogEntryType)value;
        }

        public static LocalModel.WinEventLogEntryType ToLocalData(this WebContent.WinEventLogEntryType value)
        {
            return (LocalModel.WinEventLogEntryType)value;
        }

        public static LocalModel.FeatureInfo ToLocalData(this WebContent.FeatureInfo value)
        {
            var result = new LocalModel.FeatureInfo
            {
                AlgorithmId = value.AlgorithmId,
                FeatureId = value.FeatureId
            };

            return result;
        }

        public static LocalModel.FeatureInfo ToLocalPrinoraData(this WebPrinora.FeatureInfo value)
        {
            var result = new LocalModel.FeatureInfo
            {
                AlgorithmId = value.AlgorithmId,
                FeatureId = value.FeatureId
            };

            return result;
        }

        public static WebContent.AgentSettings ToWebData(this LocalContent.AgentSettings value)
        {
            var result = new WebContent.AgentSettings
            {
                AgentId = value.AgentId,
                AgentName = value.AgentName,
                AllowAddIndexToName = value.AllowAddIndexToName,
                WorkingDirectory = value.WorkingDirectory
            };

            return result;
        }

        public static LocalModel.AgentShortInfo ToLocalData(this WebContent.AgentShortInfo value)
        {
            var result = new LocalModel.AgentShortInfo
            {
                AgentName = value.AgentName,
                IsActive = value.IsActive,
                IsDeleted = value.IsDeleted
            };

            return result;
        }

        public static WebContent.AgentConnectionInfo ToWebData(this LocalContent.AgentConnectionInfo value)
        {
            var result = new WebContent.AgentConnectionInfo
            {
                AccessToken = value.AccessToken
            };

            return result;
        }

        /// <summary>
        /// Matches the text case-insensitively against the member names Auto and Manually. Any
        /// other text falls back to Auto, and so does null, because string.Equals returns false for
        /// null. For example, "manually" gives Manually, while "xyz" gives Auto.
        /// </summary>
        public static WebContent.UpdateMode GetUpdateMode(string mode)
        {
            if (WebContent.UpdateMode.Auto.ToString().Equals(mode, StringComparison.OrdinalIgnoreCase))
                return WebContent.UpdateMode.Auto;
            if (WebContent.UpdateMode.Manually.ToString().Equals(mode, StringComparison.OrdinalIgnoreCase))
                return WebContent.UpdateMode.Manually;
            return WebContent.UpdateMode.Auto;
        }

        /// <summary>
        /// The nested version goes through ToWebDorneDexData, so the request carries revision,
        /// application type, the optional session id and the system info.
        /// </summary>
        internal static WebContent.RegisterAgentRequestDto ToWebDorneDexData(this LocalContent.RegisterAgentRequest request, Guid? sessionId, XmlElement systemInfo)
        {
            var result = new WebContent.RegisterAgentRequestDto
            {
                AgentName = request.AgentName,
                AllowAddIndexToName = request.AllowAddIndexToName,
                AgentVersion = request.AgentVersion.ToWebDorneDexData(sessionId, systemInfo)
            };

            return result;
        }

        /// <summary>
        /// ApplicationType is fixed to DorneDex instead of being read from agentVersion, and a null
        /// sessionId is passed through as null.
        /// </summary>
        internal static WebContent.AgentVersion ToWebDorneDexData(this LocalContent.AgentVersion agentVersion, Guid? sessionId, XmlElement systemInfo)
        {
            var result = new WebContent.AgentVersion
            {
                ApplicationType = WebContent.ApplicationType.DorneDex,
                MajorVersion = agentVersion.MajorVersion,
                MinorVersion = agentVersion.MinorVersion,
                PatchVersion = agentVersion.PatchVersion,
                RevisionVersion = agentVersion.RevisionVersion,
                SessionId = sessionId,
                SystemInfo = systemInfo
            };
            return result;
        }

        /// <summary>
        /// Availability and the update token come from the caller, not from the DTO. The server's
        /// Reasons become WarningMessage, and a missing MaxVersion or ReleaseInfo leaves the
        /// matching field null.
        /// </summary>
        internal static LocalContent.UpdateDataInfo ToLocalData(this WebContent.UpdateResultDto value, bool isUpdateAvailable, string updateToken)
        {
            var result = new LocalContent.UpdateDataInfo
            {
                UpdateIsAvailable = isUpdateAvailable,
                Version = value.MaxVersion?.ToLocalData(),
                WarningMessage = value.Reasons,
                UpdateToken = updateToken,
                ReleaseInfo = value.ReleaseInfo?.ToLocalData()
            };

            return result;
        }

        /// <summary>
        /// A missing revision becomes 0, so 1.2.3 with no revision maps to 1.2.3.0. The first
        /// ToVersion instead takes the fallback from its caller.
        /// </summary>
        internal static LocalContent.AgentVersion ToLocalData(this WebContent.AppVersionDataInfo value)
        {
            var result = new LocalContent.AgentVersion
            {
                MajorVersion = value.MajorVersion,
                MinorVersion = value.MinorVersion,
                PatchVersion = value.PatchVersion,
                RevisionVersion = value.RevisionVersion ?? 0
            };

            return result;
        }

        internal static LocalContent.ReleaseDataInfo ToLocalData(this WebContent.AppReleaseInfoDto value)
        {
            var result = new LocalContent.ReleaseDataInfo
            {
                DownloadUrl = value.DownloadUrl,
                SHA256 = value.SHA256,
                Size = value.Size
            };

            return result;
        }

        /// <summary>
        /// Uses the same zero fallback for a missing revision as the account content overload.
        /// </summary>
        internal static LocalContent.AgentVersion ToLocalData(this WebPrinora.AgentVersion value)
        {
            var result = new LocalContent.AgentVersion
            {
                MajorVersion = value.MajorVersion,
                MinorVersion = value.MinorVersion,
                PatchVersion = value.PatchVersion,
                RevisionVersion = value.RevisionVersion ?? 0
            };

            return result;
        }

        /// <summary>
        /// All four parts must be non-negative, or System.Version throws
        /// ArgumentOutOfRangeException. Unlike the other ToVersion, this one logs nothing.
        /// </summary>
        internal static Version ToVersion(this LocalContent.AgentVersion agentVersion)
        {
            var result = new Version(
                agentVersion.MajorVersion,
                agentVersion.MinorVersion,
                agentVersion.PatchVersion,
                agentVersion.RevisionVersion);

            return result;
        }

        internal static LocalContent.ReleaseDataInfo ToLocalData(this WebPrinora.AppReleaseInfoDto value)
        {
            var result = new LocalContent.ReleaseDataInfo
            {
                DownloadUrl = value.DownloadUrl,
                SHA256 = value.SHA256,
                Size = value.Size
            };

            return result;
        }
    }
}
