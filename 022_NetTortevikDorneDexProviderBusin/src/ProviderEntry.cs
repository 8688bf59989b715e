/*
 * Reads which product provider to load from an XML file. The first "label" element under the root
 * names an assembly and a class in its ProductProviderAssemblyName and ProductProviderClassName
 * attributes. A missing file, root or label gives an entry with both names null, which
 * ProviderPoint treats as a request for the built-in provider. Parse and I/O errors are logged and
 * rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NLog;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public struct ProviderEntry
	{
		public string ProductProviderAssemblyName;

		public string ProductProviderClassName;

		private static Logger Log
		{
			get
			{
				return LogManager.GetCurrentClassLogger();
			}
		}

		public ProviderEntry(string assemblyName, string productProviderClassName)
		{
			this.ProductProviderAssemblyName = assemblyName;
			this.ProductProviderClassName = productProviderClassName;
		}

		public static ProviderEntry Load()
		{
			// Looks for DorneDex.Provider.xml beside the executing assembly; if no directory is
			// found, the bare name is resolved against the current working directory.
			string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			return ProviderEntry.Load(string.IsNullOrEmpty(directoryName) ? "DorneDex.Provider.xml" : Path.Combine(directoryName, "DorneDex.Provider.xml"));
		}

		public static ProviderEntry Load(string fileName)
		{
			ProviderEntry.Log.Debug<string, string>("{0}. Begin. FileName: \"{1}\".", "Load", fileName);
			ProviderEntry result;
			try
			{
				if (File.Exists(fileName))
				{
					XElement root = XDocument.Load(fileName).Root;
					// Only direct children of the root named label without an XML namespace match;
					// any later label elements are ignored.
					XElement labelElement = (root != null) ? root.Elements("label").FirstOrDefault<XElement>() : null;
					if (labelElement == null)
					{
						ProviderEntry.Log.Debug("{0}. \"label\" element not found.", "Load");
						result = new ProviderEntry(null, null);
					}
					else
					{
						// A missing attribute makes only that name null, so an entry can hold an
						// assembly without a class.
						string assemblyName = (labelElement.Attribute("ProductProviderAssemblyName") != null) ? labelElement.Attribute("ProductProviderAssemblyName").Value : null;
						string productProviderClassName = (labelElement.Attribute("ProductProviderClassName") != null) ? labelElement.Attribute("ProductProviderClassName").Value : null;
						result = new ProviderEntry(assemblyName, productProviderClassName);
					}
				}
				else
				{
					ProviderEntry.Log.Debug<string, string>("{0}. File does not exist. FileName: \"{1}\".", "Load", fileName);
					result = new ProviderEntry(null, null);
				}
			}
			catch (Exception exc)
			{
				ProviderEntry.Log.Error(exc, "Load");
				// throw; rethrows the same exception with its original stack trace after logging.
				throw;
			}
			ProviderEntry.Log.Debug<string, ProviderEntry>("{0}. Return: \"{1}\".", "Load", result);
			return result;
		}

		public override string ToString()
		{
			// Used by the debug log in Load; a null name prints as empty quotes.
			return "ProductProviderAssemblyName: \"" + this.ProductProviderAssemblyName + "\"; ProductProviderClassName: \"" + this.ProductProviderClassName + "\"";
		}
	}
}
