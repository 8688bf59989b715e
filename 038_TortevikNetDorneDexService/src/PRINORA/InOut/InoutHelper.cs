/*
 * Replaces the product's settings directory with the contents of another directory, keeping a
 * temporary backup to restore from if the replacement fails. ImportConfiguration copies the
 * settings into a GUID-named folder under the temp path, deletes and recreates the settings
 * folder, and copies the given folder into it. On failure it restores from the backup and rethrows
 * to its outer catch. The outcome is not returned but stored in the static ImportStateInfo field,
 * which callers read after the call. The backup folder is deleted at the end whatever happened.
 */
using System;
using System.IO;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Directory = Net.Tortevik.DorneDex.Tools.IO.Directory;

namespace Tortevik.Net.DorneDex.Service.PRINORA.InOut
{
    /// <summary>
    /// Import state info
    /// </summary>
    public class ImportStateInfo
    {
        /// <summary>
        /// Get or set IsSuccess
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Get or set error message
        /// </summary>
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// Inout
    /// </summary>
    public static class InoutHelper
    {
        /// <summary>
        /// Overwritten by every ImportConfiguration call and null before the first one.
        /// </summary>
        public static ImportStateInfo ImportStateInfo;

        /// <summary>
        /// Import configuration
        /// </summary>
        public static void ImportConfiguration(string configurationPath)
        {
            DirectoryInfo? backup = null;

            try
            {
                var settingPath = new DirectoryInfo(ProductProvider.EnvironmentInfo.GetSettingsPath());

                // If the backup copy fails, backup stays null and the settings are untouched. The
                // failure is recorded and the finally block has nothing to delete.
                backup = BackupConfiguration(settingPath);

                try
                {
                    var path = ProductProvider.EnvironmentInfo.GetSettingsPath();

                    // The recursive delete empties the settings folder completely, so after a
                    // successful import it holds only what the copy below brings in.
                    System.IO.Directory.Delete(path, true);
                    var dstDir = System.IO.Directory.CreateDirectory(path);

                    Directory.Copy(
                        new DirectoryInfo(configurationPath),
                        dstDir,
                        true);
                }
                catch (Exception e)
                {
                    try
                    {
                        RestoreConfiguration(backup, settingPath);
                    }
                    catch (Exception ex)
                    {
                        // When the restore also fails, the recorded ErrorMessage is the restore
                        // failure's. The import failure is kept as its inner exception.
                        e = new Exception(ex.Message, e);
                    }

                    throw e;
                }

                // On success the message is an empty string rather than null.
                ImportStateInfo = new ImportStateInfo
                {
                    ErrorMessage = string.Empty, IsSuccess = true
                };
            }
            catch (Exception ex)
            {
                ImportStateInfo = new ImportStateInfo
                {
                    IsSuccess = false, ErrorMessage = ex.Message
                };
            }
            finally
            {
                // The backup is removed after both success and failure. Deletion errors are
                // ignored so that cleanup never changes the recorded outcome.
                if (backup != null)
                {
                    try
                    {
                        backup.Delete(true);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private static void RestoreConfiguration(DirectoryInfo backup, DirectoryInfo settingPath)
        {
            Directory.Copy(
                backup,
                settingPath,
                true);
        }

        private static DirectoryInfo BackupConfiguration(DirectoryInfo settingPath)
        {
            // A fresh GUID names the folder, so each import gets its own backup folder.
            var backup = System.IO.Directory.CreateDirectory(
                Path.Combine(
                    Path.GetTempPath(), Guid.NewGuid().ToString()));

            Directory.Copy(
                settingPath,
                backup,
                true);

            return backup;
        }
    }
}
