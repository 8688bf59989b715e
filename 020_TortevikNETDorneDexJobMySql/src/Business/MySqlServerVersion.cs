/*
 * Splits a server version description into numeric Major, Minor and Trivial parts and a
 * letters-only edition word, which ToString formats back as edition-major.minor.trivial.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tortevik.NET.DorneDex.Job.MySql.Business
{
    public class MySqlServerVersion
    {
        public MySqlServerVersion(string description)
        {
            // The pattern needs at least one dot, and only the first match is used.
            var regex = new Regex(@"\d+(\.\d+)+");
            var version = regex.Match(description).ToString();

            if (!string.IsNullOrEmpty(version))
            {
                // For "5.7.22-log", removing the version leaves "-log", which is trimmed to "log".
                Edition = ExtractServerEdition(description.Replace(version, string.Empty).Trim(' ', '-'));

                var dotSeparatedValues = version.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                // A missing or unparsable part leaves its property at 0, and any fourth part is
                // ignored.
                if (dotSeparatedValues.Length > 0 && int.TryParse(dotSeparatedValues[0], out int major))
                {
                    Major = major;
                }

                if (dotSeparatedValues.Length > 1 && int.TryParse(dotSeparatedValues[1], out int minor))
                {
                    Minor = minor;
                }

                if (dotSeparatedValues.Length > 2 && int.TryParse(dotSeparatedValues[2], out int trivial))
                {
                    Trivial = trivial;
                }
            }
            else
            {
                // When no version is found, all three numbers stay 0.
                Edition = description;
            }
        }

        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Trivial { get; private set; }

        public string Edition { get; private set; }

        public static string ExtractServerEdition(string exitionText)
        {
            var result = exitionText;

            if (!string.IsNullOrEmpty(result))
            {
                // Keeps only the leading letters, so "community server" yields "community".
                result = new string(result.TakeWhile(char.IsLetter).ToArray());
            }

            return result;
        }

        public override string ToString()
        {
            // The "5.7.22-log" example gives "log-5.7.22".
            return string.Format("{0}-{1}.{2}.{3}", Edition, Major, Minor, Trivial);
        }
    }
}
