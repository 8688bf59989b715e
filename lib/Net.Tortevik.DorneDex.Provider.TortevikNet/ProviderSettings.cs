using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NLog;

namespace Net.Tortevik.DorneDex.Provider.TortevikNet
{
	/// <summary>
	/// Settings of the default provider that a machine may change: the attributes of the "label"
	/// element of DorneDex.Provider.xml beside the library (the file that names the provider;
	/// the watchdog reads its names from the same element), and over them the environment
	/// variables DORNEDEX_&lt;ATTRIBUTE&gt; (e.g. DORNEDEX_SERVICEHOMEPAGE), so that every address
	/// can point at this machine.
	/// </summary>
	public class ProviderSettings
	{
		public const string FileName = "DorneDex.Provider.xml";

		public const string VariablePrefix = "DORNEDEX_";

		private readonly Dictionary<string, string> _values;

		private static Logger Log
		{
			get { return LogManager.GetCurrentClassLogger(); }
		}

		public ProviderSettings(IDictionary<string, string> values)
		{
			_values = new Dictionary<string, string>(values ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
		}

		public static string DefaultFilePath
		{
			get
			{
				string directoryName = Path.GetDirectoryName(typeof(ProviderSettings).Assembly.Location);
				return string.IsNullOrEmpty(directoryName) ? FileName : Path.Combine(directoryName, FileName);
			}
		}

		/// <summary>
		/// A missing or unreadable file gives no values, so every setting takes its default.
		/// </summary>
		public static ProviderSettings Load(string fileName)
		{
			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			try
			{
				if (File.Exists(fileName))
				{
					XElement label = XDocument.Load(fileName).Root?.DescendantsAndSelf("label").FirstOrDefault();
					if (label != null)
					{
						foreach (XAttribute attribute in label.Attributes())
						{
							values[attribute.Name.LocalName] = attribute.Value;
						}
					}
				}
			}
			catch (Exception exc)
			{
				Log.Warn(exc, "{0}. The provider file can't be read; defaults are used. FileName: \"{1}\".", nameof(Load), fileName);
			}
			return new ProviderSettings(values);
		}

		/// <summary>
		/// The environment variable first, then the file, then the default.
		/// </summary>
		public string Get(string name, string defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(VariablePrefix + name.ToUpperInvariant());
			if (string.IsNullOrEmpty(value))
			{
				_values.TryGetValue(name, out value);
			}
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}
	}
}
