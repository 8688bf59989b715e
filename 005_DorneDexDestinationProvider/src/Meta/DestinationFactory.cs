/*
 * Maps each supported destination kind between its short id and its "dst:" key, and builds the
 * metadata that names the assembly file and the two classes used for that kind. A string key is
 * first turned into an id, and the id then selects the metadata, so both ways of asking give the
 * same result. Ids 1 to 12 are known. Any other id or key throws InvalidOperationException instead
 * of returning null.
 */
using System;

namespace DorneDex.Destination.Provider.Meta
{
    /// <summary>
    /// Holds no state. Both public methods delegate to static lookups, so any instance gives the
    /// same answers.
    /// </summary>
    public class DestinationFactory
    {
        /// <summary>
        /// Resolves in two steps. For example, "dst:Box" gives id 7, and id 7 gives metadata with
        /// MetaDataId 7 and key "dst:Box". An unknown key throws in GetMetaDataId before any
        /// metadata is built.
        /// </summary>
        public DestinationMetaData GetMetaData(string configurationKey)
        {
            return GetDestinationMetaData(GetMetaDataId(configurationKey));
        }

        /// <summary>
        /// Used when the caller already holds the stored numeric destination type, as
        /// ReadDestination and LoadDestinationDataInfo do.
        /// </summary>
        public DestinationMetaData GetMetaData(short configurationId)
        {
            return GetDestinationMetaData(configurationId);
        }

        /// <summary>
        /// Each call returns a new DestinationMetaData, so callers never share one object or its
        /// cached root path. The order of the cases does not matter, because the switch matches on
        /// the value. Every entry sets DestinationPath to empty, so its root path is the
        /// application base directory. Every entry is also marked installed, so the Create methods
        /// do not return null for these kinds.
        /// </summary>
        internal static DestinationMetaData GetDestinationMetaData(short metaDataId)
        {
            switch (metaDataId)
            {
                case 1: // Folder
                    // The MetaDataId and ConfigurationKey here must agree with the "dst:Folder" →
                    // 1 case in GetMetaDataId. Otherwise a lookup by key and a lookup by id would
                    // return different kinds.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.dll",
                        IsInstalled = true,
                        MetaDataId = 1,
                        ConfigurationKey = "dst:Folder",
                        ConfigurationClassName = "Net.Tortevik.DorneDex.Destination.Folder.FolderConfiguration",
                        JobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.Folder.FolderJobDestinationInfo"
                    };
                case 2: // FTP
                    // Class names must be full type names exactly as compiled, because they are
                    // later looked up by name in this library and in the loaded assembly file. A
                    // typo leads to a null type or a failed instantiation.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.Ftp.dll",
                        IsInstalled = true,
                        MetaDataId = 2,
                        ConfigurationKey = "dst:FTP",
                        ConfigurationClassName = "Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpConfiguration",
                        JobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpJobDestinationInfo"
                    };
                // Ids 3 and 12 share DorneDex.Destination.AmazonS3.dll but load different classes,
                // so changing that assembly affects both kinds.
                case 3: // S3
                    // The key "dst:AmazonS3" is what the serializer sees in a Type attribute. It
                    // has to equal the text in the matching GetMetaDataId case character for
                    // character.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.AmazonS3.dll",
                        IsInstalled = true,
                        MetaDataId = 3,
                        ConfigurationKey = "dst:AmazonS3",
                        ConfigurationClassName = "Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Configuration",
                        JobDestinationInfoClassName =
                            "Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3JobDestinationInfo"
                    };
                case 4: // Dropbox
                    // This entry's class names do not carry the longer namespace prefix used by
                    // ids 1 to 3. Each entry stores its own full name, and nothing derives one
                    // name from another.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.Dropbox.dll",
                        IsInstalled = true,
                        MetaDataId = 4,
                        ConfigurationKey = "dst:Dropbox",
                        ConfigurationClassName = "DorneDex.Destination.Dropbox.Impl.DropboxConfiguration",
                        JobDestinationInfoClassName = "DorneDex.Destination.Dropbox.Impl.DropboxJobDestinationInfo"
                    };
                case 5: // Google
                    // The id is 5 and the key is "dst:GoogleDrive". Neither the id nor the
                    // assembly file name is derived from the key, so both are kept in step by
                    // hand.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.GoogleDrive.dll",
                        IsInstalled = true,
                        MetaDataId = 5,
                        ConfigurationKey = "dst:GoogleDrive",
                        ConfigurationClassName = "DorneDex.Destination.GoogleDrive.Impl.DriveConfiguration",
                        JobDestinationInfoClassName = "DorneDex.Destination.GoogleDrive.Impl.DriveJobDestinationInfo"
                    };
                case 8: // AzureStorage
                    // Id 8 comes before id 6 here and in GetMetaDataId. Only the values matter,
                    // not their position.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.AzureStorage2.dll",
                        IsInstalled = true,
                        MetaDataId = 8,
                        ConfigurationKey = "dst:AzureStorage",
                        ConfigurationClassName = "DorneDex.Destination.AzureStorage2.Impl.StorageConfiguration",
                        JobDestinationInfoClassName = "DorneDex.Destination.AzureStorage2.Impl.StorageJobDestinationInfo"
                    };
                case 6: // OneDrive
                    // The key "dst:OneDrive" is also the start of "dst:OneDrive4Business".
                    // Matching is on the whole string, so the two keys never collide.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.OneDrive.dll",
                        IsInstalled = true,
                        MetaDataId = 6,
                        ConfigurationKey = "dst:OneDrive",
                        ConfigurationClassName = "Net.Tortevik.DorneDex.Destination.OneDrive.Impl.OneDriveConfiguration",
                        JobDestinationInfoClassName =
                            "Net.Tortevik.DorneDex.Destination.OneDrive.Impl.OneDriveJobDestinationInfo"
                    };
                case 9: // OneDrive4Business
                    // Id 9 has its own assembly file and classes, separate from id 6.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.OneDrive4Business.dll",
                        IsInstalled = true,
                        MetaDataId = 9,
                        ConfigurationKey = "dst:OneDrive4Business",
                        ConfigurationClassName =
                            "Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.OneDrive4BusinessConfiguration",
                        JobDestinationInfoClassName =
                            "Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.OneDrive4BusinessJobDestinationInfo"
                    };
                case 7: // Box
                    // The id is 7 and the key is "dst:Box". The metadata object is rebuilt on
                    // every lookup, not cached.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.Box.dll",
                        IsInstalled = true,
                        MetaDataId = 7,
                        ConfigurationKey = "dst:Box",
                        ConfigurationClassName = "Net.Tortevik.DorneDex.Destination.Box.Impl.BoxConfiguration",
                        JobDestinationInfoClassName = "Net.Tortevik.DorneDex.Destination.Box.Impl.BoxJobDestinationInfo"
                    };
                case 10: // BackBlaze
                    // The id is 10 and the key is "dst:BackBlaze". Like every entry here, it is
                    // marked installed with an empty destination path.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.BackBlaze.dll",
                        IsInstalled = true,
                        MetaDataId = 10,
                        ConfigurationKey = "dst:BackBlaze",
                        ConfigurationClassName = "DorneDex.Destination.BackBlaze.Impl.BackBlazeConfiguration",
                        JobDestinationInfoClassName = "DorneDex.Destination.BackBlaze.Impl.BackBlazeJobDestinationInfo"
                    };
                case 11: // YandexDisk
                    // The class names use a short "YD" form. Lookups compare the exact full names,
                    // so any renamed class must be changed here too.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.YandexDisk.dll",
                        IsInstalled = true,
                        MetaDataId = 11,
                        ConfigurationKey = "dst:YandexDisk",
                        ConfigurationClassName = "Net.Tortevik.DorneDex.Destination.YandexDisk.Impl.YDConfiguration",
                        JobDestinationInfoClassName =
                            "Net.Tortevik.DorneDex.Destination.YandexDisk.Impl.YDJobDestinationInfo"
                    };
                case 12: // S3Compatible
                    // These classes live in a nested namespace inside the shared assembly. They
                    // are told apart from id 3's classes only by their full names.
                    return new DestinationMetaData()
                    {
                        DestinationPath = string.Empty,
                        AssemblyFileName = "DorneDex.Destination.AmazonS3.dll",
                        IsInstalled = true,
                        MetaDataId = 12,
                        ConfigurationKey = "dst:S3Compatible",
                        ConfigurationClassName =
                            "Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible.S3CompatibleConfiguration",
                        JobDestinationInfoClassName =
                            "Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible.S3CompatibleJobDestinationInfo"
                    };
                // Any other value, for example 0 or 13, throws with the id in the message:
                // MetaDataId is not supported: "13".
                default:
                    throw new InvalidOperationException($"MetaDataId is not supported: \"{metaDataId}\".");
            }
        }

        /// <summary>
        /// The inverse of GetDestinationMetaData. Matching is exact and case-sensitive, so
        /// "dst:ftp" is rejected, and a null key also falls through to the default case. A new kind
        /// needs a case in both switches with the same id and key.
        /// </summary>
        internal static short GetMetaDataId(string configurationKey)
        {
            switch (configurationKey)
            {
                case "dst:Folder":
                    return 1;
                case "dst:FTP":
                    return 2;
                case "dst:AmazonS3":
                    return 3;
                case "dst:Dropbox":
                    return 4;
                case "dst:GoogleDrive":
                    return 5;
                case "dst:AzureStorage":
                    return 8;
                case "dst:OneDrive":
                    return 6;
                case "dst:OneDrive4Business":
                    return 9;
                case "dst:Box":
                    return 7;
                case "dst:BackBlaze":
                    return 10;
                case "dst:YandexDisk":
                    return 11;
                case "dst:S3Compatible":
                    return 12;
                default:
                    // The unsupported key is quoted in the message. The serializer's array-item
                    // handler reaches this for any "dst:" value that is not listed.
                    throw new InvalidOperationException($"The configuration key is not supported: \"{configurationKey}\".");
            }
        }
    }
}
