/*
 * Reads and writes the named values of one folder through the storage handler, each name joined to
 * the folder path by ValuePath. Typed getters parse the stored string and return the given default
 * when it is null or does not parse; typed setters format the value with SetString.
 */
using System;
using System.Globalization;

namespace Net.Tortevik.DorneDex.Defs.Storage
{
	/// <summary>
	/// One settings folder: values read and written by name. Numbers and dates are kept in the
	/// invariant culture; a value that does not read as the type asked for gives the default.
	/// </summary>
	public class SettingsNode
	{
		internal SettingsNode(IStorageHandler storageHandler, string nodePath)
		{
			StorageHandler = storageHandler;
			NodePath = nodePath;
		}

		public IStorageHandler StorageHandler { get; }

		public string NodePath { get; }

		public string GetString(string name, string defValue = null) => StorageHandler.GetString(ValuePath(name), defValue);

		public void SetString(string name, string value) => StorageHandler.SetString(ValuePath(name), value);

		/// <summary>
		/// For example, "42" gives 42, while "4.2" or "1,000" fails NumberStyles.Integer and gives
		/// defValue.
		/// </summary>
		public int GetInt32(string name, int defValue = 0)
			=> int.TryParse(GetString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defValue;

		public void SetInt32(string name, int value) => SetString(name, value.ToString(CultureInfo.InvariantCulture));

		public bool GetBool(string name, bool defValue = false)
			=> bool.TryParse(GetString(name), out var value) ? value : defValue;

		/// <summary>
		/// This writes "True" or "False", which bool.TryParse reads back regardless of case.
		/// </summary>
		public void SetBool(string name, bool value) => SetString(name, value.ToString());

		public DateTime GetDateTime(string name, DateTime defValue)
			=> DateTime.TryParse(GetString(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value) ? value : defValue;

		/// <summary>
		/// The "o" round-trip format keeps ticks and Kind, which GetDateTime restores through
		/// DateTimeStyles.RoundtripKind.
		/// </summary>
		public void SetDateTime(string name, DateTime value) => SetString(name, value.ToString("o", CultureInfo.InvariantCulture));

		public bool IsValueExists(string name) => StorageHandler.IsValueExists(ValuePath(name));

		public void DeleteValue(string name) => StorageHandler.DeleteValue(ValuePath(name));

		private string ValuePath(string name) => StorageHandler.Combine(NodePath, name);
	}
}
