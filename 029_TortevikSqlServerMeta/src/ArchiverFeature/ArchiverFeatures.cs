/*
 * Archive file extensions for 7-Zip, zip and exe files, kept as constants in two forms: plain
 * strings, whose volume entries still hold a regex digit escape, and Pattern strings, written as
 * regular expressions with escaped dots.
 */
namespace Tortevik.SqlServerMeta.ArchiverFeature
{
    public static class ArchiverFeatures
    {
        public const string FileExtension7Zip = ".7z";
        public const string FileExtension7ZipVolumeZip = ".zip.\\d";
        public const string FileExtension7ZipVolume7Zip = ".7z.\\d";

        public const string FileExtensionZip = ".zip";
        public const string FileExtensionZipVolume = ".z\\d";

        public const string FileExtensionExe = ".exe";

        public const string FileExtensionPattern7Zip = @"\.7z";
        /// <summary>
        /// Unlike the plain volume forms, which allow one digit, \d+ here accepts multi-digit
        /// volume numbers such as .zip.012.
        /// </summary>
        public const string FileExtensionPattern7ZipVolumeZip = @"\.zip\.\d+";
        public const string FileExtensionPattern7ZipVolume7Zip = @"\.7z\.\d+";

        public const string FileExtensionPatternZip = @"\.zip";
        public const string FileExtensionPatternZipVolume = @"\.z\d+";

        public const string FileExtensionPatternExe = @"\.exe";
    }
}
