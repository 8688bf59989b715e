using System;
using System.IO;
using Net.Tortevik.DorneDex.Provider.Context;

namespace Net.Tortevik.DorneDex.Defs.Storage
{
	/// <summary>
	/// The settings of the product's programs on this machine, as nodes (folders) of named values.
	/// Node paths join names with <see cref="Path.DirectorySeparatorChar"/>, e.g. "Ads\Dev".
	/// </summary>
	public class SettingsStorage
	{
		private static string _defaultRootPath;

		/// <summary>
		/// Root folder of the settings that <see cref="SettingsStorage()"/> uses: the product's
		/// settings folder (IEnvironmentInfo.GetSettingsPath, the common application data folder
		/// of the producer and product), unless a program sets another; null puts it back.
		/// </summary>
		public static string DefaultRootPath
		{
			get => _defaultRootPath ?? ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath();
			set => _defaultRootPath = value;
		}

		public SettingsStorage()
			: this(new FolderStorageHandler(DefaultRootPath))
		{
		}

		public SettingsStorage(IStorageHandler storageHandler)
		{
			StorageHandler = storageHandler ?? throw new ArgumentNullException(nameof(storageHandler));
		}

		public IStorageHandler StorageHandler { get; }

		/// <summary>
		/// The node at <paramref name="nodePath"/>, made when it is missing.
		/// </summary>
		public SettingsNode CreateNode(string nodePath)
		{
			if (!StorageHandler.IsFolderExists(nodePath))
				StorageHandler.CreateFolder(nodePath);
			return new SettingsNode(StorageHandler, nodePath);
		}

		/// <summary>
		/// The node at <paramref name="nodePath"/>, or null when it does not exist.
		/// </summary>
		public SettingsNode GetNode(string nodePath)
		{
			return StorageHandler.IsFolderExists(nodePath) ? new SettingsNode(StorageHandler, nodePath) : null;
		}
	}
}
