using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public class TempFolderInfo
    {
        public TempFolderInfo(string path)
        {
            Path = path;
            IsSystem = EvaluateIsSystem(path);
        }

        /// <summary>
        /// True when the full path starts with the Windows folder path. The comparison ignores case
        /// and any trailing separator. A null or empty path, or a machine with no Windows folder, gives false.
        /// </summary>
        private static bool EvaluateIsSystem(string path)
        {
            var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(windows))
            {
                return false;
            }

            var winDir = new DirectoryInfo(windows);
            var isSystem = new DirectoryInfo(path).FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar)
                .StartsWith(winDir.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.CurrentCultureIgnoreCase);

            return isSystem;
        }

        /// <summary>
        /// Inside the Windows folder, a per-user subfolder is used. Example: C:\Windows\Temp
        /// becomes C:\Windows\Temp\&lt;user name&gt;. With a null Path this returns null.
        /// </summary>
        public string GetTempPath()
        {
            if (!IsSystem)
            {
                return Path;
            }

            return System.IO.Path.Combine(Path, Environment.UserName);
        }

        public string Path { get; }

        public bool IsSystem { get; }

        public override string ToString()
        {
            return Path ?? String.Empty;
        }
    }
}
