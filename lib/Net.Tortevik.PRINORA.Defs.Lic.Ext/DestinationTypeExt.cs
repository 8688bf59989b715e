using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.PRINORA.Defs.Lic;

namespace Net.Tortevik.PRINORA.Defs.Lic.Ext
{
	/// <summary>
	/// Two separate switches over DestinationType. A new member must be added to each; otherwise
	/// IsOauth returns false and GetName returns the enum name.
	/// </summary>
	public static class DestinationTypeExt
	{
		/// <summary>
		/// Whether the destination signs in with OAuth tokens kept in its access info.
		/// </summary>
		public static bool IsOauth(this DestinationType destinationType)
		{
			switch (destinationType)
			{
				// Folder, Ftp, AmazonS3, AzureStorage, BackBlaze and S3Compatible fall to the
				// default case and count as not OAuth.
				case DestinationType.Dropbox:
				case DestinationType.GoogleDrive:
				case DestinationType.OneDrive:
				case DestinationType.OneDrive4Business:
				case DestinationType.Box:
				case DestinationType.YandexDisk:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The display name of the kind of destination; an unknown kind gives its enum name.
		/// </summary>
		public static string GetName(this DestinationType destinationType)
		{
			switch (destinationType)
			{
				case DestinationType.Folder:
					return Strings.Wc_FolderDestinationName;
				case DestinationType.Ftp:
					return Strings.Wc_FtpDestinationName;
				case DestinationType.AmazonS3:
					return Strings.Wc_AmazonS3ServiceName;
				case DestinationType.Dropbox:
					return Strings.Wc_DropboxDestinationName;
				case DestinationType.GoogleDrive:
					return Strings.Wc_GoogleDriveServiceName;
				case DestinationType.OneDrive:
					return Strings.Wc_OneDriveServiceName;
				case DestinationType.Box:
					return Strings.Wc_BoxServiceName;
				case DestinationType.AzureStorage:
					return Strings.Dst_WindowsAzureStorageDestinationName;
				case DestinationType.OneDrive4Business:
					return Strings.Wc_OneDrive4BusinessServiceName;
				case DestinationType.BackBlaze:
					return Strings.Wc_BackBlazeServiceName;
				case DestinationType.YandexDisk:
					return Strings.Wc_YandexDiskServiceName;
				case DestinationType.S3Compatible:
					return Strings.Wc_S3CompatibleDestintionName;
				// Enum ToString gives the member name, and a value with no named member gives its
				// number as text.
				default:
					return destinationType.ToString();
			}
		}
	}
}
