/*
 * Creates the product provider that an entry names. It falls back to the built-in ProductProvider
 * when no assembly is named or the assembly file is absent.
 */
using Net.Tortevik.DorneDex.Provider.TortevikNet;
using System;
using System.IO;
using System.Reflection;

namespace Net.Tortevik.DorneDex.Provider.Business
{
	public class ProviderPoint
	{
		public ProviderEntry Entry { get; }

		public ProviderPoint(ProviderEntry entry)
		{
			this.Entry = entry;
		}

		public IProductProvider LoadProductProvider()
		{
			ProductProviderBase productProviderBase;
			if (string.IsNullOrEmpty(this.Entry.ProductProviderAssemblyName))
			{
				productProviderBase = new ProductProvider();
			}
			else
			{
				string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				// The assembly name is resolved beside the executing assembly, or used as given
				// when that directory is unknown.
				string assemblyPath = string.IsNullOrEmpty(directoryName) ? this.Entry.ProductProviderAssemblyName : Path.Combine(directoryName, this.Entry.ProductProviderAssemblyName);
				if (File.Exists(assemblyPath))
				{
					// Creates the named class from the file and casts it; a type that does not
					// derive from ProductProviderBase throws InvalidCastException.
					productProviderBase = (ProductProviderBase)Activator.CreateInstanceFrom(assemblyPath, this.Entry.ProductProviderClassName).Unwrap();
				}
				else
				{
					productProviderBase = new ProductProvider();
				}
			}
			// Links the new provider back to this point; each call creates a fresh instance.
			productProviderBase.ProviderPoint = this;
			return productProviderBase;
		}
	}
}
