using System.IO;

namespace Net.Tortevik.DorneDex.Tools.IO
{
	/// <summary>Folder operations System.IO lacks.</summary>
	public static class Directory
	{
		/// <summary>
		/// Copies the folder's files and subfolders into target (created when missing); with
		/// overwrite, files already there are replaced, else a file already there throws.
		/// </summary>
		public static void Copy(DirectoryInfo source, DirectoryInfo target, bool overwrite)
		{
			if (!source.Exists)
			{
				throw new DirectoryNotFoundException($"The folder \"{source.FullName}\" does not exist.");
			}

			target.Create();
			foreach (var file in source.GetFiles())
			{
				file.CopyTo(Path.Combine(target.FullName, file.Name), overwrite);
			}

			foreach (var folder in source.GetDirectories())
			{
				Copy(folder, new DirectoryInfo(Path.Combine(target.FullName, folder.Name)), overwrite);
			}
		}
	}
}
