using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Provider.Utility
{
	public static class PathTools
	{
		/// <summary>
		/// The file in which an update of the product, downloaded but not installed, waits in the
		/// temporary folder: TEMP\folderName\fileName.update. A new installation deletes it, so
		/// the updater does not offer an older version again.
		/// </summary>
		public static string GetUpdatePathTools(string folderName, string fileName)
		{
			if (string.IsNullOrEmpty(folderName))
			{
				throw new ArgumentNullException(nameof(folderName));
			}
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException(nameof(fileName));
			}
			return Path.Combine(Path.GetTempPath(), folderName, fileName + ".update");
		}
	}
}
