/*
 * Reads timeout settings from settingsPath\Service\Timeouts.xml. The file is loaded on the first
 * RootElement access and cached for the life of the instance, so later edits are not seen. TryGet
 * evaluates an XPath and converts the first matching element's text with a TypeDescriptor
 * converter. TryGetTimeSpan reads whole seconds through TryGet, and CombineNodes builds the paths.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using NLog;

namespace Net.Tortevik.DorneDex.Tools.Timeouts
{
	/// <summary>
	/// Основной класс, работающий с файлом пользовательских настроек таймаутов
	/// </summary>
	public class CustomTimeoutsHelper
	{
		/// <summary>
		/// конструктор
		/// </summary>
		/// <exception cref="ArgumentException">Не указан путь к файлу с настройками</exception>
		public CustomTimeoutsHelper(
			string settingsPath)
		{
			// An empty string is rejected as well as null, and both throw ArgumentNullException.
			if (string.IsNullOrEmpty(settingsPath))
				throw new ArgumentNullException(nameof(settingsPath));

			_syncRoot = new object();
			_timeoutsFileInfo = new FileInfo(Path.Combine(settingsPath, SettingsFolderName, SettingsFileName));
		}

		/// <summary>
		/// A missing file yields an empty XDocument whose Root is null, so Exist is false. A file
		/// that fails to load throws here.
		/// </summary>
		public bool Exist => null != RootElement?.Root;

		/// <summary>
		/// Корневой элемент файла с настройками
		/// </summary>
		protected XDocument RootElement
		{
			get
			{
				if (null == _rootElement)
				{
					lock (_syncRoot)
					{
						// The volatile field lets readers skip the lock once the file is loaded,
						// and this second check stops two threads from both loading it.
						if (null == _rootElement)
						{
							_rootElement = _timeoutsFileInfo.Exists
									? XDocument.Load(_timeoutsFileInfo.FullName)
									: new XDocument();
						}
					}
				}
				return _rootElement;
			}
		}

		/// <summary>
		/// Получить таймаут операции. Если настройка не найдена, возвращается результат "false"
		/// </summary>
		/// <param name="timeout">Таймаут в секундах. Если настройка не найдена, возвращается результат "false"</param>
		public bool TryGetTimeSpan(string xPath, out TimeSpan timeout)
		{
			// Example: an element containing 45 gives true and 45 seconds. A missing node or text
			// that is not an integer gives false and TimeSpan.Zero.
			var success = TryGet(xPath, out int timeoutS);
			timeout = success
				? TimeSpan.FromSeconds(timeoutS)
				: default(TimeSpan);
			return success;
		}

		/// <summary>
		/// Общий способ, позволяющий получить любое значение из файла
		/// </summary>
		public bool TryGet<T>(string xPath, out T value)
		{
			Log.Debug("{0}. Begin. XPath: \"{1}\".", nameof(TryGet), xPath);
			string valStr = null;
			try
			{
				var root = RootElement;
				if (null == root)
				{
					value = default(T);
					Log.Debug("{0}. Return: \"{1}\". Value: \"{2}\".", nameof(TryGet), false, value);
					return false;
				}

				// A result that is not a node set, such as a number from count(), fails the cast
				// and is treated as not found. An attribute match makes Cast<XElement> throw, and
				// the catch turns that into false.
				var xpValue = root.XPathEvaluate(xPath) as IEnumerable;
				valStr = xpValue?.Cast<XElement>().FirstOrDefault()?.Value;
				Log.Trace("{0}. Convert. ValStr: \"{1}\"; Type: \"{2}\".", nameof(TryGet), valStr, typeof(T));
				if (null == valStr)
				{
					value = default(T);
					Log.Debug("{0}. Return: \"{1}\". Value: \"{2}\".", nameof(TryGet), false, value);
					return false;
				}

				var converter = TypeDescriptor.GetConverter(typeof(T));
				if (null == converter)
				{
					value = default(T);
					Log.Debug("{0}. Return: \"{1}\". Value: \"{2}\".", nameof(TryGet), false, value);
					return false;
				}

				// A conversion error, such as abc read as int, lands in the catch below. The same
				// catch covers XML load and XPath errors, so TryGet returns false instead of
				// throwing.
				value = (T) (converter.ConvertFromString(valStr));
				Log.Debug("{0}. Return: \"{1}\". Value: \"{2}\".", nameof(TryGet), true, value);
				return true;
			}
			catch (Exception error)
			{
				Log.Error(error, "{0}. ValStr: \"{1}\"; Type: \"{2}\".", nameof(TryGet), valStr, typeof(T));
				value = default(T);
				Log.Debug("{0}. Return: \"{1}\". Value: \"{2}\".", nameof(TryGet), false, value);
				return false;
			}
		}

		/// <summary>
		/// Склеить путь к элементам
		/// </summary>
		public static string CombineNodes(params string[] nodes)
		{
			if (null == nodes)
				throw new ArgumentNullException(nameof(nodes));

			// Example: CombineNodes(TimeoutConfigurationNode, "Install") gives
			// TimeoutConfiguration/Install; node names are neither checked nor escaped.
			return string.Join($@"/", nodes);
		}

		#region Private

		private static Logger Log => LogManager.GetCurrentClassLogger();

		private readonly FileInfo _timeoutsFileInfo;
		private volatile XDocument _rootElement;

		private const string SettingsFolderName = "Service";
		private const string SettingsFileName = "Timeouts.xml";

		public const string TimeoutConfigurationNode = "TimeoutConfiguration";

		private object _syncRoot;

		#endregion // Private
	}
}
