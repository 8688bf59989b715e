/*
 * Returns the last segment of a path split on both slash kinds, skipping empty pieces, so
 * "a/b\c.txt" gives "c.txt"; null or empty input comes back unchanged.
 */
using System.Linq;

namespace DorneDex.Destination.Dropbox.Impl
{
	internal static class FileTools
	{
		public static readonly char[] PathDelimiters = { '/', '\\' };


		public static string ExtractFileName(string fullName)
		{
			return string.IsNullOrEmpty(fullName) ? fullName : fullName.Split(PathDelimiters, System.StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
		}

	}
}
