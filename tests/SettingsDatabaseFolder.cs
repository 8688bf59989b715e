using System;
using System.Data.SQLite;
using System.IO;
using Net.Tortevik.DorneDex.Context.Context.Data;

namespace Tests
{
	/// <summary>
	/// A fresh temporary folder that the service's settings databases (DatabaseHandler.DatabaseFolder)
	/// are made in for one test; Dispose lets go of the folder and removes it.
	/// </summary>
	internal sealed class SettingsDatabaseFolder : IDisposable
	{
		public SettingsDatabaseFolder(string name)
		{
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dornedex-" + name + "-" + Guid.NewGuid().ToString("N"));
			DatabaseHandler.DatabaseFolder = Path;
		}

		public string Path { get; }

		public void Dispose()
		{
			DatabaseHandler.DatabaseFolder = null;
			SQLiteConnection.ClearAllPools();
			try { Directory.Delete(Path, true); } catch (IOException) { }
		}
	}
}
