using System;
using System.Linq;
using Net.Tortevik.DorneDex.Client.Resources;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Folder;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.JobScripting;
using Net.Tortevik.DorneDex.Job.Business.Common.RestoreJob;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.RestoreJob;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Messages.Data.Job.Email;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Db;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Restore;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;
using PRINORA.Channel.Contract.DataContract.Restore;
using PRINORA.Channel.Contract.DataContract.Proxy;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
    public static partial class Convectors
    {
        /// <summary>
        /// Maps the app's proxy settings to the service's form. A disabled proxy becomes null
        /// rather than an object with its flag off, so callers must treat null as "no proxy". The
        /// argument itself must not be null, because Enabled is read first.
        /// </summary>
        public static WebProxySettings ToWebProxySettings(this WebProxySettingsInfo webProxySettingsInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. Enabled: \"{1}\".", nameof(ToWebProxySettings), webProxySettingsInfo.Enabled);

            WebProxySettings result;

            if (webProxySettingsInfo.Enabled)
            {
                // The password is logged only as asterisks of the same length, so a null password
                // shows as an empty string. The user name and address are logged as they are.
                log.Debug("{0}. Address: \"{1}\"; UseDefaultCredentials: \"{2}\"; UserName: \"{3}\"; Password: \"{4}\"; BypassProxyOnLocal: \"{5}\".",
                    nameof(ToWebProxySettings), webProxySettingsInfo.Address, webProxySettingsInfo.UseDefaultCredentials, webProxySettingsInfo.UserName,
                        new string('*', (webProxySettingsInfo.Password ?? string.Empty).Length), webProxySettingsInfo.Bypass);

                result = new WebProxySettings
                {
                    Address = webProxySettingsInfo.Address,
                    UseDefaultCredentials = webProxySettingsInfo.UseDefaultCredentials,
                    Credentials = new UserCredentials { UserName = webProxySettingsInfo.UserName, Password = webProxySettingsInfo.Password },
                    BypassProxyOnLocal = webProxySettingsInfo.Bypass,
                };
            }
            else
            {
                result = null;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(ToWebProxySettings), result);

            return result;
        }

        /// <summary>
        /// This is a plain numeric cast, so both LogOnType enums must keep the same underlying
        /// values. A value with no match is passed through unchanged and does not fail.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LogOnType ToServiceData(this global::PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.LogOnType value)
        {
            return (global::Net.Tortevik.DorneDex.Job.Business.Common.Job.LogOnType)value;
        }

        /// <summary>
        /// The password is copied in clear text, so the result must not be logged or shown as it
        /// is. The method cast relies on both enums having matching values.
        /// </summary>
        public static EncryptionInfo ToDesktopData(this IEncryptionInfo encryptionInfo)
        {
            return new EncryptionInfo
            {
                Password = encryptionInfo.Password,
                IsEncryptionEnabled = encryptionInfo.IsEncryptionEnabled,
                EncryptionMethod = (EncryptionMethod)encryptionInfo.EncryptionMethod,
                EncryptionStrength = encryptionInfo.EncryptionStrength
            };
        }

        public static DecryptionInfo ToDesktopData(this IDecryptionInfo decryptionInfo)
        {
            return new DecryptionInfo
            {
                IsDecryptionEnabled = decryptionInfo.IsDecryptionEnabled,
                Password = decryptionInfo.Password,
            };
        }

        /// <summary>
        /// This is the reverse of ToDesktopData. The password passes through unmasked.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Compression.EncryptionInfo ToService(this EncryptionInfo encryptionInfo)
        {
            return new global::Net.Tortevik.DorneDex.Job.Compression.EncryptionInfo
            {
                Password = encryptionInfo.Password,
                IsEncryptionEnabled = encryptionInfo.IsEncryptionEnabled,
                EncryptionMethod = encryptionInfo.EncryptionMethod,
                EncryptionStrength = encryptionInfo.EncryptionStrength,
            };
        }

        public static global::Net.Tortevik.DorneDex.Job.Compression.DecryptionInfo ToService(this DecryptionInfo decryptionInfo)
        {
            return new global::Net.Tortevik.DorneDex.Job.Compression.DecryptionInfo
            {
                IsDecryptionEnabled = decryptionInfo.IsDecryptionEnabled,
                Password = decryptionInfo.Password,
            };
        }

        /// <summary>
        /// A null input gives null, so an absent sign-in token stays absent across the conversion.
        /// </summary>
        public static EmailOauthTokenInfo ToTokenInfo(this EmailOauthInfo emailOauthInfo)
        {
            if (emailOauthInfo == null)
            {
                return null;
            }

            return new EmailOauthTokenInfo
            {
                AccessToken = emailOauthInfo.AccessToken,
                RefreshToken = emailOauthInfo.RefreshToken,
                ExpiresAt = emailOauthInfo.ExpiresAt,
                AccountEmail = emailOauthInfo.AccountEmail
            };
        }

        public static EmailOauthInfo ToEmailOauthInfo(this EmailOauthTokenInfo tokenInfo)
        {
            if (tokenInfo == null)
            {
                return null;
            }

            return new EmailOauthInfo
            {
                AccessToken = tokenInfo.AccessToken,
                RefreshToken = tokenInfo.RefreshToken,
                ExpiresAt = tokenInfo.ExpiresAt,
                AccountEmail = tokenInfo.AccountEmail
            };
        }

        /// <summary>
        /// Builds a display copy that keeps only the expiry and the account e-mail. The access and
        /// refresh tokens are left null, so the result must never be converted back with
        /// ToTokenInfo and saved, or the stored tokens would be wiped.
        /// </summary>
        public static EmailOauthInfo ToMaskedEmailOauthInfo(this EmailOauthInfo source)
        {
            if (source == null)
            {
                return null;
            }

            return new EmailOauthInfo
            {
                ExpiresAt = source.ExpiresAt,
                AccountEmail = source.AccountEmail
            };
        }

        private static IDatabaseBackupInfo SetDatabases(this IDatabaseBackupInfo result, DataBackupInfo databaseBackupInfo)
        {
            // Only database names are kept. Any other per-database data in DataBases is dropped.
            result.Databases = databaseBackupInfo
                .DataBases
                .Select(info =>
                {
                    return info.Name;
                })
                .ToArray();
            result.AllNonSystemDatabases = databaseBackupInfo.AllNonSystemDatabases;
            // A null exclude list becomes one empty entry, not an empty array, because
            // "".Split(',') yields [""]. In the same way, "a,,b" yields an empty middle entry, and
            // spaces are not trimmed.
            result.ExcludeDatabases = (databaseBackupInfo.ExcludeDatabases ?? string.Empty).Split(',');
            return result;
        }

        /// <summary>
        /// A logger is looked up on every access rather than cached.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
