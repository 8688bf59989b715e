/*
 * Wraps a temporary folder path and records whether it lies inside the Windows directory; for such
 * paths GetTempPath adds a subfolder for the current user.
 */
using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class TempFolderInfo
    {
        public TempFolderInfo(string path)
        {
            Path = path;
            IsSystem = EvaluateIsSystem(path);
        }

        private static bool EvaluateIsSystem(string path)
        {
            // A null or empty path is never treated as a system path.
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            var sysPathDir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            var curtPathDir = new DirectoryInfo(path);

            // Trailing separators are trimmed from both paths before a case-insensitive prefix
            // test, so C:\Windows\Temp\ checked against C:\Windows gives true.
            return curtPathDir.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar).StartsWith(sysPathDir.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.CurrentCultureIgnoreCase);
        }

        public string GetTempPath()
        {
            // With the system path C:\Windows\Temp and user svc this returns C:\Windows\Temp\svc;
            // any other path is returned unchanged.
            return IsSystem
                ? System.IO.Path.Combine(Path, Environment.UserName)
                : Path;
        }
        public string Path { get; private set; }

        /// <summary>
        /// Item in the Windows folder.
        /// </summary>
        public bool IsSystem { get; private set; }

        public override string ToString()
        {
            return Path ?? string.Empty;
        }
    }
}
