/*
 * Contract for a path-addressed store of folders and string values, with helpers to combine and
 * resolve paths and to clear everything.
 */
namespace Net.Tortevik.DorneDex.Defs.Storage
{
	public interface IStorageHandler
	{
		bool IsFolderExists(string path);
		void CreateFolder(string path);
		void DeleteFolder(string path);

		bool IsValueExists(string path);
		void DeleteValue(string path);

		void SetString(string path, string value);
		string GetString(string path, string defValue);

		string Combine(string path1, string path2);
		void Clear();

		string GetFullPath(string path);
	}
}
