/*
 * Holds, for each backup destination, a fixed set of constants: a meta key, a display name, a
 * short numeric ID, an assembly file name, and the full names of a configuration class and a job
 * destination info class. GetDestinationName is the only code here, and it maps a numeric ID back
 * to a display name through a switch over the ID constants. Every value is a C# const, so any
 * assembly that references one gets a copy of the value when it compiles. After changing a value
 * here, those assemblies must be rebuilt to see it.
 */
namespace Net.Tortevik.DorneDex.Destination.Defs
{
	/// <summary>
	/// \brief Repository for destinations IDs, assemblies file names, assemblies class names, etc. 
	/// </summary>
	public static class Destinations
	{


		/// <summary>
		/// \brief DestinationMetaPrefix
		/// </summary>
		public const string DestinationMetaPrefix = "dst:";

		/// <summary>
		/// Every meta key starts with DestinationMetaPrefix, but the rest of the key is not always
		/// the display name. For example, the Amazon S3 key ends in AmazonS3, while its name is
		/// "Amazon S3" with a space.
		/// </summary>
		public const string FolderDestinationMetaKey = "dst:Folder";
		public const string FolderDestinationName = "Folder";
		/// <summary>
		/// The ID constants are the case labels of the switch in GetDestinationName. If two
		/// destinations are given the same ID, the code no longer compiles, and a new ID does
		/// nothing there until a case is added for it.
		/// </summary>
		public const short FolderDestinationMetaId = 1;
		/// <summary>
		/// The file name and the two class names are plain text with nothing binding them to real
		/// types. A spelling change here or in the named assembly breaks the match without any
		/// compiler error.
		/// </summary>
		public const string FolderAssemblyFileName = "DorneDex.Destination.dll";
		public const string FolderConfigurationClassName = "Net.Tortevik.DorneDex.Destination.Folder.FolderConfiguration";
		public const string FolderJobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.Folder.FolderJobDestinationInfo";

		public const string FtpDestinationMetaKey = "dst:FTP";
		public const string FtpDestinationName = "FTP";
		public const short FtpDestinationMetaId = 2;
		public const string FtpAssemblyFileName = "DorneDex.Destination.Ftp.dll";
		public const string FtpConfigurationClassName = "Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpConfiguration";
		public const string FtpJobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpJobDestinationInfo";

		public const string AmazonS3DestinationMetaKey = "dst:AmazonS3";
		public const string AmazonS3DestinationName = "Amazon S3";
		public const short AmazonS3DestinationMetaId = 3;
		public const string AmazonS3AssemblyFileName = "DorneDex.Destination.AmazonS3.dll";
		public const string AmazonS3ConfigurationClassName = "Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Configuration";
		public const string AmazonS3JobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3JobDestinationInfo";

		public const string DropboxDestinationMetaKey = "dst:Dropbox";
		public const string DropboxDestinationName = "Dropbox";
		public const short DropboxDestinationMetaId = 4;
		public const string DropboxAssemblyFileName = "DorneDex.Destination.Dropbox.dll";
		/// <summary>
		/// Dropbox, Google Drive, Azure Storage and Backblaze class names lack the Net.Tortevik
		/// prefix, so the strings must be kept exactly as they are rather than brought into line
		/// with the others.
		/// </summary>
		public const string DropboxConfigurationClassName = "DorneDex.Destination.Dropbox.Impl.DropboxConfiguration";
		public const string DropboxJobDestinationInfoClassName = "DorneDex.Destination.Dropbox.Impl.DropboxJobDestinationInfo";

		public const string GoogleDriveDestinationMetaKey = "dst:GoogleDrive";
		public const string GoogleDriveDestinationName = "Google Drive";
		public const short GoogleDriveDestinationMetaId = 5;
		/// <summary>
		/// Despite its field name, this holds a file name ending in .dll, the same kind of value
		/// the other destinations keep in their AssemblyFileName fields.
		/// </summary>
		public const string GoogleDriveAssemblyName = "DorneDex.Destination.GoogleDrive.dll";
		public const string GoogleDriveConfigurationClassName = "DorneDex.Destination.GoogleDrive.Impl.DriveConfiguration";
		public const string GoogleDriveJobDestinationInfoClassName = "DorneDex.Destination.GoogleDrive.Impl.DriveJobDestinationInfo";

		public const string OneDriveDestinationMetaKey = "dst:OneDrive";
		public const string OneDriveDestinationName = "OneDrive";
		public const short OneDriveDestinationMetaId = 6;
		public const string OneDriveAssemplyNameFileName = "DorneDex.Destination.OneDrive.dll";
		public const string OneDriveConfigurationClassName = "Net.Tortevik.DorneDex.Destination.OneDrive.Impl.OneDriveConfiguration";
		public const string OneDriveJobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.OneDrive.Impl.OneDriveJobDestinationInfo";

		public const string AzureStorageDestinationMetaKey = "dst:AzureStorage";
		public const string AzureStorageDestinationName = "Windows Azure Storage";
		public const short AzureStorageDestinationMetaId = 8;
		/// <summary>
		/// Both the file name and the namespace of the two class names carry the 2 suffix, so they
		/// must be changed together.
		/// </summary>
		public const string AzureStorageAssemblyFileName = "DorneDex.Destination.AzureStorage2.dll";
		public const string AzureStorageConfigurationClassName = "DorneDex.Destination.AzureStorage2.Impl.StorageConfiguration";
		public const string AzureStorageJobDestinationInfoClassName = "DorneDex.Destination.AzureStorage2.Impl.StorageJobDestinationInfo";

		public const string OneDrive4BusinessDestinationMetaKey = "dst:OneDrive4Business";
		public const string OneDrive4BusinessDestinationName = "OneDrive4Business";
		public const short OneDrive4BusinessDestinationMetaId = 9;
		public const string OneDrive4BusinessAssemplyNameFileName = "DorneDex.Destination.OneDrive4Business.dll";
		public const string OneDrive4BusinessConfigurationClassName = "Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.OneDrive4BusinessConfiguration";
		public const string OneDrive4BusinessJobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.OneDrive4BusinessJobDestinationInfo";

		public const string BoxDestinationMetaKey = "dst:Box";
		/// <summary>
		/// Box has ID 7 although it is declared after ID 9, so the IDs do not follow declaration
		/// order. The highest ID in use is 12, which must be checked before a new one is picked.
		/// </summary>
		public const short BoxDestinationMetaId = 7;
		public const string BoxDestinationName = "Box";
		public const string BoxAssemplyNameFileName = "DorneDex.Destination.Box.dll";
		public const string BoxConfigurationClassName = "Net.Tortevik.DorneDex.Destination.Box.Impl.BoxConfiguration";
		public const string BoxJobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.Box.Impl.BoxJobDestinationInfo";

		public const string BackBlazeDestinationMetaKey = "dst:BackBlaze";
		public const short BackBlazeDestinationMetaId = 10;
		public const string BackBlazeDestinationName = "Backblaze B2";
		public const string BackBlazeAssemplyNameFileName = "DorneDex.Destination.BackBlaze.dll";
		public const string BackBlazeConfigurationClassName = "DorneDex.Destination.BackBlaze.Impl.BackBlazeConfiguration";
		public const string BackBlazeJobDestinationInfoClassName = "DorneDex.Destination.BackBlaze.Impl.BackBlazeJobDestinationInfo";

		public const string YandexDiskDestinationMetaKey = "dst:YandexDisk";
		public const short YandexDiskDestinationMetaId = 11;
		public const string YandexDiskDestinationName = "Yandex.Disk";
		public const string YandexDiskAssemplyNameFileName = "DorneDex.Destination.YandexDisk.dll";
		public const string YandexDiskConfigurationClassName = "Net.Tortevik.DorneDex.Destination.YandexDisk.Impl.YDConfiguration";
		public const string YandexDiskJobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.YandexDisk.Impl.YDJobDestinationInfo";

		public const string S3CompatibleDestinationMetaKey = "dst:S3Compatible";
		public const short S3CompatibleDestinationMetaId = 12;
		public const string S3CompatibleDestinationName = "S3 Compatible";
		/// <summary>
		/// This is the same file name as AmazonS3AssemblyFileName. S3 Compatible differs from
		/// Amazon S3 only in its two class names, which sit in an S3Compatible sub-namespace of the
		/// Amazon S3 classes.
		/// </summary>
		public const string S3CompatibleAssemblyFileName = "DorneDex.Destination.AmazonS3.dll";
		public const string S3CompatibleConfigurationClassName = "Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible.S3CompatibleConfiguration";
		public const string S3CompatibleJobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible.S3CompatibleJobDestinationInfo";

		/// <summary>
		/// \brief Gets destination name by ID, or "Unknown" for an unknown ID.
		/// </summary>
		public static string GetDestinationName(short id)
		{
			// Each case returns the name constant paired with its ID. For example, 8 gives
			// "Windows Azure Storage" and 7 gives "Box", while 0, any negative ID, or 13 and above
			// fall to the default and give "Unknown".
			switch (id)
			{
				case FolderDestinationMetaId: return FolderDestinationName;
				case FtpDestinationMetaId: return FtpDestinationName;
				case AmazonS3DestinationMetaId: return AmazonS3DestinationName;
				case DropboxDestinationMetaId: return DropboxDestinationName;
				case GoogleDriveDestinationMetaId: return GoogleDriveDestinationName;
				case OneDriveDestinationMetaId: return OneDriveDestinationName;
				case AzureStorageDestinationMetaId: return AzureStorageDestinationName;
                case OneDrive4BusinessDestinationMetaId: return OneDrive4BusinessDestinationName;
				case BoxDestinationMetaId: return BoxDestinationName;
				case BackBlazeDestinationMetaId: return BackBlazeDestinationName;
                case YandexDiskDestinationMetaId: return YandexDiskDestinationName;
                case S3CompatibleDestinationMetaId: return S3CompatibleDestinationName;
                default: return "Unknown";
			}
		}
	}
}
