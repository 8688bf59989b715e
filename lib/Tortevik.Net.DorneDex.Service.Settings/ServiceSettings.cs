using System;
using System.IO;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Provider.Context;
using NLog;

namespace Tortevik.Net.DorneDex.Service.Settings
{
	/// <summary>
	/// Settings the service keeps for itself between runs (the message listener's intensive mode).
	/// They are stored in "ServiceSettings.xml" in the product's settings folder; every change is
	/// written at once. A missing or unreadable file gives empty settings.
	/// </summary>
	[DataContract(Name = "ServiceSettings", Namespace = "")]
	public class ServiceSettings
	{
		private const string FileName = "ServiceSettings.xml";

		private static readonly object SyncRoot = new object();
		private static volatile ServiceSettings _settings;

		private int? _requestInterval;
		private DateTime? _requestExpiration;

		/// <summary>
		/// The file the settings are kept in; null (the default) takes the product's settings folder.
		/// </summary>
		public static string FilePath { get; set; }

		/// <summary>
		/// The settings, read from the file on first use.
		/// </summary>
		public static ServiceSettings Settings
		{
			get
			{
				if (_settings == null)
				{
					lock (SyncRoot)
					{
						if (_settings == null)
							_settings = Load(GetFilePath());
					}
				}

				return _settings;
			}
		}

		/// <summary>
		/// Forgets the settings read, so that the next use reads the file again.
		/// </summary>
		public static void Reset()
		{
			lock (SyncRoot)
				_settings = null;
		}

		/// <summary>
		/// The message listener's intensive request interval (ms), or null when it is not in intensive mode.
		/// </summary>
		[DataMember(Order = 0)]
		public int? RequestInterval
		{
			get { return _requestInterval; }
			set
			{
				_requestInterval = value;
				Save();
			}
		}

		/// <summary>
		/// When the intensive mode ends, or null.
		/// </summary>
		[DataMember(Order = 1)]
		public DateTime? RequestExpiration
		{
			get { return _requestExpiration; }
			set
			{
				_requestExpiration = value;
				Save();
			}
		}

		[IgnoreDataMember]
		private string Path { get; set; }

		private static string GetFilePath()
		{
			return FilePath ?? System.IO.Path.Combine(ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath(), FileName);
		}

		private static ServiceSettings Load(string path)
		{
			ServiceSettings result = null;
			try
			{
				if (File.Exists(path))
				{
					using (var stream = File.OpenRead(path))
						result = (ServiceSettings)new DataContractSerializer(typeof(ServiceSettings)).ReadObject(stream);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetCurrentClassLogger().Warn(ex, "ServiceSettings. The settings file cannot be read: \"{0}\".", path);
			}

			result = result ?? new ServiceSettings();
			result.Path = path;
			return result;
		}

		private void Save()
		{
			// Values set while the file is being read have no path yet: nothing to write then.
			if (Path == null)
				return;

			lock (SyncRoot)
			{
				try
				{
					var folder = System.IO.Path.GetDirectoryName(Path);
					if (!string.IsNullOrEmpty(folder))
						Directory.CreateDirectory(folder);

					var temp = Path + ".tmp";
					using (var stream = File.Create(temp))
						new DataContractSerializer(typeof(ServiceSettings)).WriteObject(stream, this);

					if (File.Exists(Path))
						File.Delete(Path);
					File.Move(temp, Path);
				}
				catch (Exception ex)
				{
					LogManager.GetCurrentClassLogger().Warn(ex, "ServiceSettings. The settings file cannot be written: \"{0}\".", Path);
				}
			}
		}
	}
}
