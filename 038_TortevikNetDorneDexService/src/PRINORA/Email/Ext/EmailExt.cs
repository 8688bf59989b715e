/*
 * Extension helpers that turn backup object types, backup type letters and destinations into
 * localized display names, and map the email sender's list status to an EmailResultType. Each
 * switch has a fallback: the enum member's own name, an empty string, or a result chosen by
 * whether a message is present.
 */
using System;
using Net.Tortevik.PRINORA.Defs.Destination.S3Compatible;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Client.Resources.Data.Email;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobLog;
using LicDestinationType = Net.Tortevik.PRINORA.Defs.Lic.DestinationType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Ext
{
	public static class EmailExt
	{
		/// <summary>
		/// Only SendClientTooMuchLetters maps to FailedRetry; the other named failure statuses are
		/// final. An unlisted status counts as Failed when a message is present, and as Success
		/// when the message is null or empty.
		/// </summary>
		public static EmailResultType ToEmailResultType(this SendEmailListStatus status, string message)
		{
			switch (status)
			{
				case SendEmailListStatus.EmailAddressValidationFailedHard:
					return EmailResultType.Failed;
				case SendEmailListStatus.SendClientValidationFailedHard:
					return EmailResultType.Failed;
				case SendEmailListStatus.SendClientTooMuchLetters:
					return EmailResultType.FailedRetry;
				case SendEmailListStatus.SendingGatewayLimitationFailed:
					return EmailResultType.Failed;
				case SendEmailListStatus.Success:
					return EmailResultType.Success;
				default:
					if (!String.IsNullOrEmpty(message))
					{
						return EmailResultType.Failed;
					}

					return EmailResultType.Success;
			}
		}

		/// <summary>
		/// Full, differential and log database backups get localized names; any other object type
		/// returns its enum member name.
		/// </summary>
		public static string GetTypeName(this ObjectType objectType)
		{
			switch (objectType)
			{
				case ObjectType.DatabaseFull:
					return LocalStrings.M_FullBackup;
				case ObjectType.DatabaseDifferential:
					return LocalStrings.M_DiffBackup;
				case ObjectType.DatabaseLog:
					return LocalStrings.M_TranLogBackup;
				default:
					return objectType.ToString();
			}
		}

		/// <summary>
		/// For S3-compatible destinations the Tag holds an S3PresetType name, which is parsed
		/// case-insensitively; an empty Tag falls back to the generic type name. A Tag that names
		/// no enum member makes Enum.Parse throw ArgumentException.
		/// </summary>
		public static string GetDestinationName(this DestinationPlacePointInfo destinationPlacePointInfo)
		{
			if (destinationPlacePointInfo.DestinationType == DestinationType.S3Compatible)
			{
				var presetType = destinationPlacePointInfo.Tag;
				if (string.IsNullOrEmpty(presetType))
				{
					return destinationPlacePointInfo.DestinationType.GetName();
				}
				var s3presetType = (S3PresetType)Enum.Parse(typeof(S3PresetType), presetType, true);
				return S3Destination.GetDestinationName(LicDestinationType.S3Compatible, s3presetType);
			}

			return destinationPlacePointInfo.DestinationType.GetName();
		}

		/// <summary>
		/// Destination types not listed below return their enum member name.
		/// </summary>
		public static string GetName(this DestinationType destinationType)
		{
			switch (destinationType)
			{
				case DestinationType.AmazonS3:
					return Strings.Wc_AmazonS3ServiceName;
				case DestinationType.Dropbox:
					return Strings.Wc_DropboxDestinationName;
				case DestinationType.Folder:
					return Strings.Wc_FolderDestinationName;
				case DestinationType.Ftp:
					return Strings.Wc_FtpDestinationName;
				case DestinationType.GoogleDrive:
					return Strings.Wc_GoogleDriveServiceName;
				case DestinationType.OneDrive:
					return Strings.Wc_OneDriveServiceName;
				case DestinationType.Azure:
					return Strings.Dst_WindowsAzureStorageDestinationName;
				case DestinationType.OneDrive4Business:
					return Strings.Wc_OneDrive4BusinessServiceName;
				case DestinationType.BackBlaze:
					return Strings.Wc_BackBlazeServiceName;
				case DestinationType.YandexDisk:
					return Strings.Wc_YandexDiskServiceName;
				case DestinationType.S3Compatible:
					return Strings.Wc_S3CompatibleDestintionName;
				default:
					return destinationType.ToString();
			}
		}

		/// <summary>
		/// Maps the backup codes 'f', 'd', 'l' and 'i' to short localized names; any other
		/// character yields an empty string.
		/// </summary>
		public static string GetTypeName(this char backupType)
		{
			switch (backupType)
			{
				case 'f':
					return LocalStrings.M_FullBackupShort;
				case 'd':
					return LocalStrings.M_DiffBackupShort;
				case 'l':
					return LocalStrings.M_TranLogBackupShort;
				case 'i':
					return LocalStrings.M_IncBackupShort;
				default:
					return String.Empty;
			}
		}
	}
}
