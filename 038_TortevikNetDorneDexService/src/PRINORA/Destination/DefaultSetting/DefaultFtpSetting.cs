/*
 * Holds the default FTP destination values and decides whether given FTP settings still match
 * them. The constants feed both the check and CreateDefaultSettings, so changing one changes both.
 */
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Network;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting
{
    public static class DefaultFtpSetting
    {
        public const int DefaultFtpPort = 21;
        public const FtpProtocol DefaultFtpProtocol = FtpProtocol.Ftp;
        public const FtpConnectionType DefaultFtpConnectionType = FtpConnectionType.Active;
        public const bool DefaultKepAlive = false;
        public const int DefaultMaxSpeed = 0;
        public const int DefaultInterval = 1000;

        public static bool IsDefaultSettings(this JobDestinationFtpInfo info)
        {
            // A null FtpDestinationSettingsInfo counts as default; access data and the job path
            // are not examined.
            return info.FtpDestinationSettingsInfo?.IsDefaultSettings() ?? true;
        }

        public static bool IsDefaultSettings(this FtpDestinationSettingsInfo info)
        {
            // Passive mode is tolerated only for SFTP, keep-alive must be off, and MaxSpeed must
            // equal 0. SFTP must also not verify the server fingerprint. Host, port and protocol
            // are otherwise not compared. Example: SFTP, passive, keep-alive off, speed 0 and no
            // fingerprint check gives true; plain FTP in passive mode gives false.
            if ((info.ConnectionType == FtpConnectionType.Active || info.FtpProtocol == FtpProtocol.Sftp)
                && (info.KeepAlive == DefaultKepAlive)
                && (info.MaxSpeed == DefaultMaxSpeed)
                && (info.Interval == DefaultInterval || info.KeepAlive == DefaultKepAlive)
                && !(info.FtpProtocol == FtpProtocol.Sftp && info.VerifyServerFingerprint))
            {
                return true;
            }

            return false;
        }
        
        public static JobDestinationFtpInfo CreateDefaultSettings()
        {
            // Login and password start empty with manual authentication. The host name is empty,
            // and every other setting takes the constants above.
            var info = new JobDestinationFtpInfo
            {
                JobId = null,
                DestinationId = null,
                FtpAccessInfo = new FtpAccessInfo
                {
                    AuthenticationMethod = AuthenticationMethod.Manual,
                    Password = string.Empty,
                    Login = string.Empty
                },
                FtpDestinationSettingsInfo = new FtpDestinationSettingsInfo
                {
                    HostName = string.Empty,
                    FtpProtocol = DefaultFtpProtocol,
                    Port = DefaultFtpPort,
                    ConnectionType = DefaultFtpConnectionType,
                    KeepAlive = DefaultKepAlive,
                    MaxSpeed = DefaultMaxSpeed,
                    Interval = DefaultInterval
                },
                JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings(),
                IsDefaultAdvancedSetting = true
            };

            return info;
        }
    }
}
