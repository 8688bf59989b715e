/*
 * Formats file lists and byte counts as short text for log messages. Both list methods wrap each
 * file name in parentheses and join them with ", ", and one of them adds a readable size from
 * GetFileLengthText. The size methods pick a 1024-based unit, format to three decimals and then
 * strip trailing zeros with RemoveLastZeroDecimals.
 */
using System.IO;
using System.Text;

namespace Net.Tortevik.DorneDex.Log.Utils
{
    public static class FileLogExt
    {
        /// <summary>
        /// files must not be null. An empty array gives an empty string, and one file skips the
        /// StringBuilder while giving the same "(name : size)" form as each item of the loop.
        /// </summary>
        public static string GetVolumesLogString(FileInfo[] files)
        {
            if (files.Length == 0)
                return string.Empty;

            if (files.Length == 1)
                return $"({files[0].Name} : {GetFileLengthText(files[0].Length)})";

            var strB = new StringBuilder();
            foreach (var file in files)
            {
                if (strB.Length > 0)
                    strB.Append(", ");
                strB.AppendFormat("({0} : {1})", file.Name, GetFileLengthText(file.Length));
            }
            return strB.ToString();
        }

        public static string GetFilesLogString(FileInfo[] files)
        {
            if (files.Length == 0)
                return string.Empty;

            if (files.Length == 1)
                return $"({files[0].Name})";

            var strB = new StringBuilder();
            foreach (var file in files)
            {
                if (strB.Length > 0)
                    strB.Append(", ");
                strB.AppendFormat("({0})", file.Name);
            }
            return strB.ToString();
        }

        /// <summary>
        /// -1 maps to "unknow" with no unit, and any other value below 1024, negatives included, is
        /// shown as whole bytes. Larger values are divided by the unit. For example, 1536 gives
        /// 1.500, trimmed to 1.5, then 1.5KB, and 1048576 gives 1.000, trimmed to 1, then 1MB, with
        /// a dot as the culture's separator.
        /// </summary>
        public static string GetFileLengthText(long length)
        {
            string sufix, value;

            if (length == -1)
            {
                value = "unknow";
                sufix = string.Empty;
            }
            else if (length < 1024)
            {
                value = $"{length:N0}";
                sufix = "B";
            }
            else if (length < 1024 * 1024)
            {
                value = $"{length / 1024d:F3}";
                sufix = "KB";
            }
            else if (length < 1024L * 1024 * 1024)
            {
                value = $"{length / (1024d * 1024):F3}";
                sufix = "MB";
            }
            else if (length < 1024L * 1024 * 1024 * 1024)
            {
                value = $"{length / (1024d * 1024 * 1024):F3}";
                sufix = "GB";
            }
            else
            {
                value = $"{length / (1024d * 1024 * 1024 * 1024):F3}";
                sufix = "TB";
            }
            value = RemoveLastZeroDecimals(value);
            value += sufix;
            return value;
        }

        /// <summary>
        /// Same thresholds and formatting as the long overload, without the -1 case, since a ulong
        /// cannot be negative.
        /// </summary>
        public static string GetFileLengthText(ulong length)
        {
            string sufix, value;
            if (length < 1024)
            {
                value = $"{length:N0}";
                sufix = "B";
            }
            else if (length < 1024 * 1024)
            {
                value = $"{length / 1024d:F3}";
                sufix = "KB";
            }
            else if (length < 1024L * 1024 * 1024)
            {
                value = $"{length / (1024d * 1024):F3}";
                sufix = "MB";
            }
            else if (length < 1024L * 1024 * 1024 * 1024)
            {
                value = $"{length / (1024d * 1024 * 1024):F3}";
                sufix = "GB";
            }
            else
            {
                value = $"{length / (1024d * 1024 * 1024 * 1024):F3}";
                sufix = "TB";
            }
            value = RemoveLastZeroDecimals(value);
            value += sufix;
            return value;
        }

        /// <summary>
        /// Uses the current culture's currency decimal separator. When the text holds it, trailing
        /// zeros are trimmed and a separator left at the end is dropped, so 10.000 becomes 10. and
        /// then 10. Text without the separator, such as 100, is left alone, so its zeros survive.
        /// </summary>
        private static string RemoveLastZeroDecimals(string value)
        {
            var result = value;
            var sep = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            if (!string.IsNullOrEmpty(sep))
            {
                // 1.000 -> 1
                if (result.Contains(sep))
                {
                    result = result.TrimEnd('0');
                    if (result.EndsWith(sep) && result.LastIndexOf(sep) > 0) //ne 10
                        result = result.Substring(0, result.Length - sep.Length);
                }
            }
            return result;
        }
    }
}
