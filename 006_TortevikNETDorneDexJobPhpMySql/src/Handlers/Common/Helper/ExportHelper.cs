/*
 * Builds the form body for a phpMyAdmin server export, flattens an XML/HTML fragment into plain
 * text, and reads the export timeout from the settings file. GetExporQuery starts from a fixed
 * parameter string and then appends one parameter for each attribute-tagged property of the backup
 * options. Adding an export option therefore only needs a new attributed property.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;

using NLog;

using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.Attributes;
using ExportOptions = Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions;
using Net.Tortevik.DorneDex.Tools.Timeouts;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper
{
	internal static class ExportHelper
	{

		#region static

		private static Logger Log => LogManager.GetCurrentClassLogger();

		#endregion

		#region static

		/// <summary>
		/// The fixed part asks for a custom quick export of data only for the one database, sent as
		/// a file with the chosen charset and compression. Option parameters follow, each starting
		/// with "&amp;".
		/// </summary>
		internal static string GetExporQuery(
			ExportOptions.FileCharSet charSet, 
			Compression compression, 
			PhpMyAdminBackupOptions backupOptions,
			string databaseName)
		{
			var log = Log;
			log.Debug(
				"{0}. DbName: \"{1}\"; CharSet: \"{2}\"; Compression: \"{3}\"; BackupOptions: \"{4}\"",
				nameof(GetExporQuery),
				databaseName,
				charSet,
				compression,
				backupOptions);

			// charset_of_file is sent once, with the chosen charset; phpMyAdmin 5.2
			// requires filename_template (older panels ignore it).
			var arg = new StringBuilder(
				$"export_type=server&"
					+ $"charset_of_file={ExportOptions.FileCharSetExt.GetName(charSet)}&"
					+ $"db_select[]={databaseName}&"
					+ $"codegen_data=&"
					+ $"codegen_format=0&"
					+ $"what=sql&"
					+ $"compression={compression.GetParamName()}&"
					+ $"asfile=sendit&"
					+ $"filename_template=@DATABASE@&"
					+ $"codegen_structure_or_data=data&"
					+ $"export_method=quick&"
					+ $"quick_or_custom=custom&"
					+ $"output_format=sendit");

			// Only public instance properties that carry PhpMyAdminParamNameAttribute become
			// parameters. A property with several such attributes sends the same value under each
			// name: attributes a and b with value x add "&a=x&b=x".
			foreach (var p in backupOptions.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				var attributes = (PhpMyAdminParamNameAttribute[])p.GetCustomAttributes(typeof(PhpMyAdminParamNameAttribute), false);
				if (attributes.Length == 0)
				{
					continue;
				}

				string value;

				// A false bool adds nothing. A true one sends a fixed non-empty value, as a
				// checked form checkbox would.
				if (p.PropertyType == typeof(bool))
				{
					if (!(bool) p.GetValue(backupOptions, null))
					{
						continue;
					}

					value = "something";
				}
				else if (p.PropertyType.IsEnum)
				{
					// Enums are sent through their GetParamName mapping rather than ToString.
					value = ((Enum)p.GetValue(backupOptions, null)).GetParamName();
				}
				else
				{
					// Any other type is sent through ToString, so a null property value throws
					// NullReferenceException here.
					value = p.GetValue(backupOptions, null).ToString();
				}

				foreach (var attribute in attributes)
				{
					arg.AppendFormat("&{0}={1}", attribute.ParamName, value);
				}
			}

			string result = arg.ToString();
			log.Debug("{0}. Return: \"{1}\"", nameof(GetExporQuery), result);
			return result;
		}

		/// <summary>
		/// Wrapping the text in one root element lets a fragment with several top-level nodes or
		/// bare text parse. Malformed markup throws XmlException. For example,
		/// "&lt;b&gt;x&lt;/b&gt;y" yields "x y ".
		/// </summary>
		internal static string ExtractInnerXml(this string s)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<dev>" + s + "</dev>");
			return ExtractInnerXml(doc.ChildNodes);
		}

		/// <summary>
		/// Walks the tree depth-first and appends each leaf node's Value followed by a space.
		/// Elements add text only through their descendants, so tag names and attributes are
		/// dropped and the result ends with a space.
		/// </summary>
		internal static string ExtractInnerXml(XmlNodeList xmlNodeList)
		{
			string str = string.Empty;

			foreach (XmlNode xmlNode in xmlNodeList)
			{
				if (xmlNode.ChildNodes.Count > 0)
				{
					str += ExtractInnerXml(xmlNode.ChildNodes);
				}
				else
				{
					str = str + xmlNode.Value + " ";
				}
			}

			return str;
		}

		/// <summary>
		/// Reads the TimeoutConfiguration/PhpMyAdmin/Export node from the custom timeouts settings.
		/// When TryGet fails, the timeout is 1800 seconds, which is 30 minutes.
		/// </summary>
		internal static int GetExportTimeoutSec()
		{
			var t = new CustomTimeoutsHelper(ProductProvider.EnvironmentInfo.GetSettingsPath());
			if (!t.TryGet<int>(CustomTimeoutsHelper.CombineNodes("TimeoutConfiguration", "PhpMyAdmin", "Export"), out var timeout))
			{
				timeout = 1800;
			}

			return timeout;
		}

		#endregion

	}
}
