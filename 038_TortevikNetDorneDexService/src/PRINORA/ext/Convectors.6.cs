using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.Net.DorneDex.Service.State.States.Ext;
using Rebex.Net;
using PRINORA.Channel.Contract.DataContract.Destination.Azure;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using PRINORA.Channel.Contract.DataContract.Proxy;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using global::Net.Tortevik.Client.Box.Core.Provider.Model;
using global::Net.Tortevik.Client.Common.SyncToGlobalDB;
using global::Net.Tortevik.Client.Dropbox.Model;
using global::Net.Tortevik.Client.GoogleDrive.Business.Model;
using global::Net.Tortevik.Client.OneDrive.Business.Model;
using global::Net.Tortevik.Client.OneDrive4Business.Business.Model;
using global::Net.Tortevik.Client.YandexDisk.Business.Model;
using global::PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;
using global::Net.Tortevik.PRINORA.Defs.Destination.S3Compatible;
using global::Net.Tortevik.DorneDex.Defs;
using global::Net.Tortevik.DorneDex.Defs.Communication;
using global::Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl;
using global::Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using global::Net.Tortevik.DorneDex.Destination.Box.Impl;
using global::Net.Tortevik.DorneDex.Destination.Core;
using global::DorneDex.Destination.Dropbox.Impl;
using global::Net.Tortevik.DorneDex.Destination.Ftp.Impl;
using global::DorneDex.Destination.GoogleDrive.Impl;
using global::Net.Tortevik.DorneDex.Destination.OneDrive.Impl;
using global::Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl;
using global::Net.Tortevik.DorneDex.Destination.YandexDisk.Impl;
using global::Net.Tortevik.DorneDex.Job.Business.Base;
using global::Net.Tortevik.DorneDex.Log.ClientContent;
using global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using global::PRINORA.Channel.Contract.DataContract.Destination.BackBlaze;
using global::PRINORA.Channel.Contract.DataContract.Destination.Box;
using global::PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using global::PRINORA.Channel.Contract.DataContract.Destination.OneDrive;
using global::PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using global::PRINORA.Channel.Contract.DataContract.Destination.S3Compatible;
using global::PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using global::PRINORA.Channel.Contract.DataContract.Ext;
using global::PRINORA.Channel.Contract.DataContract.JobInfo;
using global::PRINORA.Channel.Contract.DataContract.JobInfo.SchedulerInfo;
using global::PRINORA.Channel.Contract.DataContract.License;
using global::PRINORA.Channel.Contract.DataContract.License.SubscriptionFeature;
using global::DorneDex.Destination.AzureStorage2.Impl;
using global::DorneDex.Destination.BackBlaze.Impl;
using Dropbox = global::PRINORA.Channel.Contract.DataContract.Destination.Dropbox;
using FtpProtocol = global::PRINORA.Channel.Contract.DataContract.Destination.Ftp.FtpProtocol;
using FtpSslMode = global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpSslMode;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
    public static partial class Convectors
    {
        /// <summary>
        /// Folds the agent's protocol and SSL mode into the single protocol value the client uses;
        /// the SSL mode only matters for plain FTP and is ignored for SSH.
        /// </summary>
        private static FtpProtocol ToFtpProtocol(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol ftpProtocol, FtpSslMode ftpSslMode)
        {
            switch (ftpProtocol)
            {
                case global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ftp:
                    switch (ftpSslMode)
                    {
                        case FtpSslMode.None:
                            return FtpProtocol.Ftp;

                        case FtpSslMode.Explicit:
                            return FtpProtocol.FtpExplicit;

                        case FtpSslMode.Implicit:
                            return FtpProtocol.FtpImplicit;

                        default:
                            throw new InvalidEnumArgumentException($"FTP mode {ftpSslMode} is not supported.");
                    }
                case global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ssh:
                    return FtpProtocol.FtpShh;

                default:
                    throw new InvalidEnumArgumentException($"FTP protocol {ftpProtocol} is not supported.");
            }
        }

        /// <summary>
        /// Inverse of the two-argument overload: the client's single protocol value is split into
        /// the agent's protocol and SSL mode pair, with SSH always paired with no SSL mode.
        /// </summary>
        private static KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode> ToFtpProtocol(FtpProtocol ftpProtocol)
        {
            switch (ftpProtocol)
            {
                case FtpProtocol.Ftp:
                    return new KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode>(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ftp,
                        FtpSslMode.None);

                case FtpProtocol.FtpShh:
                    return new KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode>(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ssh,
                        FtpSslMode.None);

                case FtpProtocol.FtpExplicit:
                    return new KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode>(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ftp,
                        FtpSslMode.Explicit);

                case FtpProtocol.FtpImplicit:
                    return new KeyValuePair<global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol, FtpSslMode>(global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpProtocol.Ftp,
                        FtpSslMode.Implicit);

                default:
                    // Unknown client values fail loudly rather than defaulting, so a new protocol
                    // added on the client side must be mapped here and in the overload above.
                    throw new InvalidEnumArgumentException(nameof(FtpProtocol), (int) ftpProtocol, typeof (FtpProtocol));
            }
        }

        public static FtpConfiguration ToFtpConfigurtion(this JobDestinationFtpInfo jobDestinationFtpInfo)
        {
            var result = new FtpConfiguration
            {
                HostName = jobDestinationFtpInfo.FtpDestinationSettingsInfo.HostName,
                Port = jobDestinationFtpInfo.FtpDestinationSettingsInfo.Port,
                Protocol = ToFtpProtocol(jobDestinationFtpInfo.FtpDestinationSettingsInfo.FtpProtocol).Key,
                SslMode = ToFtpProtocol(jobDestinationFtpInfo.FtpDestinationSettingsInfo.FtpProtocol).Value,
                MaxTransferSpeed = jobDestinationFtpInfo.FtpDestinationSettingsInfo.MaxSpeed,
                ConnectionMode = jobDestinationFtpInfo.FtpDestinationSettingsInfo.ConnectionType
            };

            if (jobDestinationFtpInfo.FtpDestinationSettingsInfo.FtpAdvancedSettings != null)
            {
                result.FtpSettings = ToFtpConfiguration(jobDestinationFtpInfo.FtpDestinationSettingsInfo.FtpAdvancedSettings);
            }

            // FtpSettings is used here even when no advanced settings came from the client, so
            // this relies on FtpConfiguration supplying a default FtpSettings; a missing
            // fingerprint flag is read as false.
            result.FtpSettings.VerifyServerFingerprint = jobDestinationFtpInfo.FtpDestinationSettingsInfo?.VerifyServerFingerprint ?? false;
            result.FtpSettings.SetServerFingerprintHex(jobDestinationFtpInfo.FtpDestinationSettingsInfo?.ServerFingerprint);
            
            return result;
        }

        public static FtpSettings ToFtpConfiguration(this FtpAdvancedSettingsInfo info)
        {
            return new FtpSettings(info.ConnectPassiveLater, info.DisableInvalidPassiveModeAddressWorkaround, info.EnableControlConnectionFlushing,
                info.PauseBeforeUploadClose, info.UseLargeBuffers, info.PreferedSshHostKeyAlgorithm, info.HostKeyAlgorithms, info.EnableMlst);
        }

        public static FtpDestinationSettingsInfo ToFtpDestinationSettingsInfo(this FtpConfiguration ftpConfiguration)
        {
            var result = new FtpDestinationSettingsInfo
            {
                Port = ftpConfiguration.Port,
                HostName = ftpConfiguration.HostName,
                ConnectionType = ftpConfiguration.ConnectionMode,
                MaxSpeed = ftpConfiguration.MaxTransferSpeed.GetValueOrDefault(),
                FtpProtocol = ToFtpProtocol(ftpConfiguration.Protocol, ftpConfiguration.SslMode),
                VerifyServerFingerprint = ftpConfiguration.FtpSettings.VerifyServerFingerprint,
                ServerFingerprint = ftpConfiguration.FtpSettings.GetServerFingerprintHex()
            };

            // The advanced settings are copied only when present, yet the fingerprint fields above
            // already read FtpSettings without this check.
            if (ftpConfiguration.FtpSettings != null)
            {
                result.FtpAdvancedSettings = ToFtpDestinationSettingsInfo(ftpConfiguration.FtpSettings);
            }

            return result;
        }

        public static FtpAdvancedSettingsInfo ToFtpDestinationSettingsInfo(this FtpSettings settings)
        {
            return new FtpAdvancedSettingsInfo
            {
                ConnectPassiveLater = settings.ConnectPassiveLater,
                DisableInvalidPassiveModeAddressWorkaround = settings.DisableInvalidPassiveModeAddressWorkaround,
                EnableControlConnectionFlushing = settings.EnableControlConnectionFlushing,
                PauseBeforeUploadClose = settings.PauseBeforeUploadClose,
                UseLargeBuffers = settings.UseLargeBuffers,
                PreferedSshHostKeyAlgorithm = (global::PRINORA.Channel.Contract.DataContract.Enum.SshHostKeyAlgorithm) (byte) settings.SshHostKeyAlgorithm.GetValueOrDefault(SshHostKeyAlgorithm.DSS),
                HostKeyAlgorithms = settings.HostKeyAlgorithms,
                EnableMlst = settings.EnableMlst.GetValueOrDefault(true)
            };
        }

        public static StorageConfiguration ToAzureConfiguration(this JobDestinationAzureInfo x)
        {
            // The container name is used both as the container and as the configuration's display
            // name.
            return new StorageConfiguration(x.AzureSettingsInfo.Container, x.AzureSettingsInfo.UseCustomEndpointSuffix, x.AzureSettingsInfo.CustomEndpointSuffix)
            {
                Name = x.AzureSettingsInfo.Container
            };
        }

        public static S3Configuration ToAmazonConfiguration(this global::PRINORA.Channel.Contract.DataContract.Destination.AmazonS3.JobDestinationAmazonS3Info x)
        {
            var result = new S3Configuration
            {
                StorageClass = x.AmazonSettingsInfo.StorageClass.GetEnumMemberAttrValue<AmazonS3StorageClass>(),
                Name = x.AmazonSettingsInfo.Bucket,
                BucketName = x.AmazonSettingsInfo.Bucket,
                Region = x.AmazonSettingsInfo.Region,
                ServerSideEncryptionMethod = x.AmazonSettingsInfo.AmazonS3ServerEncryption.GetEnumMemberAttrValue<AmazonS3ServerEncryption>(),
                TransferAcceleration = x.AmazonSettingsInfo.TransferAcceleration
            };

            return result;
        }

        public static S3CompatibleConfiguration ToS3Configuration(this JobDestinationS3CompatibleInfo x)
        {
            var result = new S3CompatibleConfiguration
            {
                Name = x.S3SettingsInfo.EndPoint + x.S3SettingsInfo.Bucket,
                BucketName = x.S3SettingsInfo.Bucket,
                EndPoint = x.S3SettingsInfo.EndPoint,
                AuthenticationRegion = x.S3SettingsInfo.AuthenticationRegion,
                SupportConcurrentUpload = x.S3SettingsInfo.SupportMultipartUpload,
                PresetType = (S3PresetType) x.S3SettingsInfo.PresetType,
                SignatureVersion = x.S3SettingsInfo.SignatureVersion,
                DisableUploadPayloadSigning = x.S3SettingsInfo.DisableUploadPayloadSigning,
                AddressingMode = x.S3SettingsInfo.AddressingMode
            };

            return result;
        }

        /// <summary>
        /// Transfer acceleration is not copied back to the client, so it does not make the round
        /// trip through this method.
        /// </summary>
        public static AmazonS3SettingsInfo ToAmazonDestinationSettingsInfo(this S3Configuration x)
        {
            return new AmazonS3SettingsInfo
            {
                Bucket = x.BucketName,
                StorageClass = x.StorageClass.GetEnumMemberValue<AmazonS3StorageClass>(),
                AmazonS3ServerEncryption = x.ServerSideEncryptionMethod.GetEnumMemberValue<AmazonS3ServerEncryption>(),
                Region = x.Region
            };
        }

        public static S3CompatibleSettingsInfo ToS3DestinationSettingsInfo(this S3CompatibleConfiguration x)
        {
            return new S3CompatibleSettingsInfo
            {
                Bucket = x.BucketName,
                EndPoint = x.EndPoint,
                AuthenticationRegion = x.AuthenticationRegion,
                SupportMultipartUpload = x.SupportConcurrentUpload,
                SignatureVersion = x.SignatureVersion,
                DisableUploadPayloadSigning = x.DisableUploadPayloadSigning,
                PresetType = (byte) x.PresetType,
                AddressingMode = x.AddressingMode
            };
        }

        public static AzureSettingsInfo ToAzureDestinationSettingsInfo(this StorageConfiguration x)
        {
            return new AzureSettingsInfo
            {
                Container = x.ContainerName,
                CustomEndpointSuffix = x.CustomEndpointSuffix,
                UseCustomEndpointSuffix = x.UseCustomEndpointSuffix
            };
        }

        public static DropboxAccessInfo ToService(this global::PRINORA.Channel.Contract.DataContract.Destination.Dropbox.JobDestinationDropboxInfo info)
        {
            return new DropboxAccessInfo
            {
                TokenInfo = new DropboxTokenInfo
                {
                    AccessToken = info.Token.AccessToken,
                    RefreshToken = info.Token.RefreshToken,
                    ExpiresAt = info.Token.ExpiresAt,
                    TokenType = BearerTokenType,
                    DisplayName = info.Token.DislayName
                }
            };
        }

        public static DriveAccessInfo ToService(this JobDestinationGoogleDriveInfo info)
        {
            return new DriveAccessInfo
            {
                TokenInfo = new global::DorneDex.Destination.GoogleDrive.Impl.TokenInfo
                {
                    AccessToken = info.GoogleDriveAccessInfo.AccessToken,
                    RefreshToken = info.GoogleDriveAccessInfo.RefreshToken,
                    ExpiresAt = info.GoogleDriveAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType,
                    Version = info.GoogleDriveAccessInfo.Version
                },
                SingleToken = true
            };
        }

        public static OneDriveAccessInfo ToService(this JobDestinationOneDriveInfo info)
        {
            return new OneDriveAccessInfo
            {
                TokenInfo = new global::Net.Tortevik.DorneDex.Destination.OneDrive.Impl.TokenInfo
                {
                    AccessToken = info.OneDriveAccessInfo.AccessToken,
                    RefreshToken = info.OneDriveAccessInfo.RefreshToken,
                    ExpiresAt = info.OneDriveAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType,
                },
                SingleToken = true,
                ApiType = (OneDriveServiceType) info.OneDriveAccessInfo.ApiServiceType
            };
        }

        public static OneDrive4BusinessAccessInfo ToService(this JobDestinationOneDrive4BusinessInfo info)
        {
            return new OneDrive4BusinessAccessInfo
            {
                TokenInfo = new global::Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.TokenInfo
                {
                    AccessToken = info.OneDrive4BusinessAccessInfo.AccessToken,
                    RefreshToken = info.OneDrive4BusinessAccessInfo.RefreshToken,
                    ExpiresAt = info.OneDrive4BusinessAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType,
                },
                SingleToken = true,
                ApiType = (OneDriveForBusinessServiceType)info.OneDrive4BusinessAccessInfo.ApiServiceType
            };
        }

        public static BoxAccessInfo ToService(this JobDestinationBoxInfo info)
        {
            return new BoxAccessInfo
            {
                TokenInfo = new BoxTokenInfo
                {
                    AccessToken = info.BoxAccessInfo.AccessToken,
                    RefreshToken = info.BoxAccessInfo.RefreshToken,
                    ExpiresAt = info.BoxAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType,
                },
                SingleToken = true
            };
        }

        /// <summary>
        /// Both the account id and the application key go into the access info, while the reverse
        /// conversion below returns only the bucket name.
        /// </summary>
        public static BackBlazeConfiguration ToBackBlazeConfiguration(this JobDestinationBackBlazeInfoDto x)
        {
            var result = new BackBlazeConfiguration()
            {
                AccessInfo = new BackBlazeAccessInfo(x.BackBlazeAccessInfo.AccountId, x.BackBlazeAccessInfo.ApplicationKey),
                BucketName = x.BackBlazeSettingsInfo.BucketName
            };
            return result;
        }

        public static BackBlazeSettingsInfoDto ToBackBlazeDestinationSettingsInfo(this BackBlazeConfiguration x)
        {
            return new BackBlazeSettingsInfoDto()
            {
                BucketName = x.BucketName,
            };
        }

        /// <summary>
        /// Unlike Google Drive, OneDrive and Box, Yandex Disk access is built with SingleToken set
        /// to false.
        /// </summary>
        public static YDAccessInfo ToService(this JobDestinationYandexDiskInfoDto info)
        {
            return new YDAccessInfo
            {
                TokenInfo = new YDTokenInfo
                {
                    AccessToken = info.YandexDiskAccessInfo.AccessToken,
                    RefreshToken = info.YandexDiskAccessInfo.RefreshToken,
                    ExpiresAt = info.YandexDiskAccessInfo.ExpiresAt,
                    CreatedAt = DateTime.UtcNow,
                    TokenType = BearerTokenType
                },
                SingleToken = false
            };
        }

        /// <summary>
        /// Only the local part of the credentials id is passed to the desktop client; the password
        /// is not part of this info.
        /// </summary>
        public static JobCredentialsInfo ToDesktopInfo(this JobCredentialsShortInfo jobCredentialsInfo)
        {
            return new JobCredentialsInfo
            {
                CredentialsId = jobCredentialsInfo.Id.LocalId,
                ServerType = jobCredentialsInfo.ServerType,
                Name = jobCredentialsInfo.Name,
                IsIntegratedSecurity = jobCredentialsInfo.IsIntegratedSecurity,
                UserName = jobCredentialsInfo.UserName
            };
        }
        
        /// <summary>
        /// Backup options are built from both the backup options and the backup conditions of the
        /// database backup info, so DatabaseBackupInfo must be non-null here.
        /// </summary>
        public static BackupJobInfo ToDesktopData(this JobInfoBase jobInfoService, 
            ServiceContext serviceContext)
        {
            var result = new BackupJobInfo
            {
                CompressionInfo = ToDesktopData(jobInfoService.CompressionInfo),
                DataBackupInfo = ToDesktopData(jobInfoService.DatabaseBackupInfo),
                EmailInfo = ToDesktopData(jobInfoService.EmailInfo),
                ScriptsInfo = ToDesktopData(jobInfoService.JobScripts),
                FolderBackupInfo = ToDesktopData(jobInfoService.FolderBackupInfo),
                BackupOptionsInfo = ToDesktopInfo(jobInfoService.DatabaseBackupInfo.BackupOptions, jobInfoService.DatabaseBackupInfo.DatabaseBackupConditions),
                CommonBackupOptionsInfo = ExtractCommonBackupOptions(jobInfoService, serviceContext)
            };

            return result;
        }

        public static LicenseInfo ToDesktopData(this PrinoraLicenseState state, ServiceContext context)
        {
            // The whole state is written to the debug log, and the result logged below includes
            // the full licence key.
            Log.Debug($"{nameof(ToDesktopData)}. Begin. State: \"{state}\".");

            var result = new LicenseInfo
            {
                LicenseType = (LicenseType)(byte)state.LicenseType,
                LicenseShortKey = string.IsNullOrEmpty(state.LicenseKey) ? string.Empty : (state.LicenseKey.Length > 4 ? state.LicenseKey.Remove(0, state.LicenseKey.Length - 4) : state.LicenseKey),
                LicenseKey = state.LicenseKey,
                MaxAllowedVersion = new global::PRINORA.Channel.Contract.DataContract.VersionInfo
                {
                    // A missing maximum version is sent as int.MaxValue in every part, so the
                    // client treats every version as allowed; the revision part is always
                    // int.MaxValue.
                    MajorVersion = state.MaxAllowedVersion?.MajorVersion ?? int.MaxValue,
                    MinorVersion = state.MaxAllowedVersion?.MinorVersion ?? int.MaxValue,
                    PatchVersion = state.MaxAllowedVersion?.PatchVersion ?? int.MaxValue,
                    RevisionVersion = int.MaxValue
                },
                BadRequestMessage = state.BadRequestMessage,
                Alert = state.Alert,
                StopTrialDate = state.StopTrialDate,
                ApplicationKey = context.AgentIdentificator.AgentKey,
                ComputerName = context.AgentIdentificator.AgentName,
                StopSubscriptionDate = state.StopSubscriptionsDate ?? DateTime.MaxValue,
                LicenseEndpoint = new LicenseEndpointInfo
                {
                    PurchaseLicenseUrl = state.PurchaseLicenseUrlDecode,
                    RenewSubscriptionUrl = state.RenewSubscriptionUrlDecode,
                    DownloadMaxAllowedVersionUrl = state.DownloadMaxAllowedVersionUrl,
                    SuppurtUrl = state.GetSupportUrl()
                },
                EmailNotificationFeature = new SubscriptionFeatureInfo
                {
                    FeatureState = state.EmailNotificationFeature.PrinoraSubscriptionFeatureState,
                    ErrorMessage = string.IsNullOrEmpty(state.EmailNotificationFeature.UiWarningMessage) ? state.BadRequestMessage : state.EmailNotificationFeature.UiWarningMessage,
                    UpgradeText = state.EmailNotificationFeature.UpgradeMessageText,
                    UpgradeUrl = string.IsNullOrEmpty(state.EmailNotificationFeature.UpgradeUri) ? ProductProvider.ProductInfo.FeaturesPage : state.EmailNotificationFeature.UpgradeUri,
                    IsActiveByDefault = state.EmailNotificationFeature.IsActivyByDefault ?? true
                },
                WebLogFeatureInfo = new SubscriptionFeatureInfo
                {
                    FeatureState = state.WebLogFeature.PrinoraSubscriptionFeatureState,
                    ErrorMessage = string.IsNullOrEmpty(state.WebLogFeature.UiWarningMessage) ? state.BadRequestMessage : state.WebLogFeature.UiWarningMessage,
                    UpgradeText = state.WebLogFeature.UpgradeMessageText,
                    UpgradeUrl = string.IsNullOrEmpty(state.WebLogFeature.UpgradeUri) ? ProductProvider.ProductInfo.FeaturesPage : state.WebLogFeature.UpgradeUri,
                    IsActiveByDefault = state.WebLogFeature.IsActivyByDefault ?? true
                },
                DownAlertFeature = new SubscriptionFeatureInfo
                {
                    FeatureState = state.DownAlertFeature.PrinoraSubscriptionFeatureState,
                    ErrorMessage = string.IsNullOrEmpty(state.DownAlertFeature.UiWarningMessage) ? state.BadRequestMessage : state.DownAlertFeature.UiWarningMessage,
                    UpgradeText = state.DownAlertFeature.UpgradeMessageText,
                    UpgradeUrl = string.IsNullOrEmpty(state.DownAlertFeature.UpgradeUri) ? ProductProvider.ProductInfo.FeaturesPage : state.DownAlertFeature.UpgradeUri,
                    IsActiveByDefault = state.DownAlertFeature.IsActivyByDefault.GetValueOrDefault(false)
                }
            };

            Log.Debug($"{nameof(ToDesktopData)}. Return: \"{result}\".");

            return result;
        }

        public static FtpProxySettings ToFtpProxySettings(this FtpProxySettingsInfo ftpProxySettings)
        {
            // A disabled proxy gives null rather than a settings object, so callers treat null as
            // no proxy.
            if (!ftpProxySettings.Enabled)
            {
                return null;
            }

            return new FtpProxySettings
            {
                Host = ftpProxySettings.Address,
                AuthenticationMethod = FtpProxyAuthentication.OpenSite,
                Port = ftpProxySettings.Port,
                Credentials = new UserCredentials
                {
                    UserName = ftpProxySettings.UserName,
                    Password = ftpProxySettings.Password,
                },
                BypassProxyOnLocal = ftpProxySettings.Bypass,
                ProxyType = ftpProxySettings.FtpProxyType
            };
        }

        public static SocketProxySettings ToSFtpProxySettings(this SftpProxySettingsInfo sftpProxySettings)
        {
            if (!sftpProxySettings.Enabled)
            {
                return null;
            }

            return new SocketProxySettings
            {
                Host = sftpProxySettings.Address,
                AuthenticationMethod = SocketProxyAuthentication.Socket5,
                Port = sftpProxySettings.Port,
                Credentials = new UserCredentials
                {
                    UserName = sftpProxySettings.UserName,
                    Password = sftpProxySettings.Password,
                },
                BypassProxyOnLocal = sftpProxySettings.Bypass,
                ProxyType = sftpProxySettings.FtpProxyType,
                LocalPortRange = new PortRange
                {
                    Port = sftpProxySettings.LocalPort,
                    PortMax = sftpProxySettings.MaxPort,
                    PortMin = sftpProxySettings.MinPort,
                    RangeType = sftpProxySettings.PortRangeType
                }
            };
        }
    }
}
