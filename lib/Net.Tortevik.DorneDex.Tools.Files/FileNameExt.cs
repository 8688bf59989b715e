using System.IO;
using System.Linq;

namespace Net.Tortevik.DorneDex.Tools.Files
{
	public static class FileNameExt
	{
		/// <summary>
		/// The name made usable as a file or folder name: each character no file system takes
		/// (path separators, ':', '*', '?', '"', '<', '>', '|', control characters) becomes '_'.
		/// </summary>
		public static string CorrectFileName(this string name)
		{
			if (string.IsNullOrEmpty(name))
				return name;
			var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
			return new string(name.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
		}
	}
}
