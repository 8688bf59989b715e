using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using DorneDex.Stubs.NetPipe;
using Net.Tortevik.DorneDex.Provider.Business;
using Net.Tortevik.DorneDex.Provider.TortevikNet;
using Xunit;

namespace Tests.Provider
{
	public class ProviderTests
	{
		/// <summary>
		/// Every member is null: the tests only check which type is created and that the point
		/// attaches itself.
		/// </summary>
		public class OtherProvider : ProductProviderBase
		{
			public override IProductInfo ProductInfo => null;
			public override IProductMessages ProductMessages => null;
			public override IProductImages ProductImages => null;
			public override ICommunicationInfo CommunicationInfo => null;
			public override IEnvironmentInfo EnvironmentInfo => null;
			public override IProductInstallationActions ProductInstallationActions => null;
			public override CultureInfo CurrentUiCulture { get; set; }
		}

		// A full path: the library may run from a shadow copy, away from this assembly.
		private const string TestsAssembly = "Tests.dll";

		private static readonly string TestsAssemblyPath = typeof(ProviderTests).Assembly.Location;

		public class NotAProvider
		{
		}

		[Theory]
		[InlineData("<provider><label ProductProviderAssemblyName='P.dll' ProductProviderClassName='P.Provider'/><label ProductProviderAssemblyName='Q.dll'/></provider>", "P.dll", "P.Provider")]
		[InlineData("<provider><label ProductProviderClassName='P.Provider'/></provider>", null, "P.Provider")]
		[InlineData("<provider><other ProductProviderAssemblyName='P.dll'/></provider>", null, null)]
		[InlineData(null, null, null)]
		public void Load_ReadsTheFirstLabel_AndGivesAnEmptyEntryWithoutOne(string xml, string assemblyName, string className)
		{
			// The name is unique per run. In the null row the file is never written, and Load must
			// still give an empty entry.
			string fileName = Path.Combine(Path.GetTempPath(), "provider-" + Guid.NewGuid().ToString("N") + ".xml");
			if (xml != null)
			{
				File.WriteAllText(fileName, xml);
			}
			try
			{
				ProviderEntry entry = ProviderEntry.Load(fileName);
				Assert.Equal(assemblyName, entry.ProductProviderAssemblyName);
				Assert.Equal(className, entry.ProductProviderClassName);
			}
			finally
			{
				// File.Delete does not throw when the file was never written.
				File.Delete(fileName);
			}
		}

		[Fact]
		public void Load_OfMalformedXml_Throws()
		{
			string fileName = Path.Combine(Path.GetTempPath(), "provider-" + Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(fileName, "<provider><label");
			try
			{
				// ThrowsAny also accepts types derived from XmlException.
				Assert.ThrowsAny<XmlException>(() => ProviderEntry.Load(fileName));
			}
			finally
			{
				File.Delete(fileName);
			}
		}

		[Theory]
		[InlineData(null, null, typeof(ProductProvider))]
		[InlineData("Missing.dll", "Missing.Provider", typeof(ProductProvider))]
		[InlineData(TestsAssembly, "Tests.Provider.ProviderTests+OtherProvider", typeof(OtherProvider))]
		public void LoadProductProvider_CreatesTheNamedProviderOrTheDefault_AndAttachesItself(string assemblyName, string className, Type expected)
		{
			// A missing assembly falls back to the default ProductProvider instead of throwing.
			var point = new ProviderPoint(new ProviderEntry(assemblyName == TestsAssembly ? TestsAssemblyPath : assemblyName, className));
			IProductProvider provider = point.LoadProductProvider();
			Assert.Equal(expected.FullName, provider.GetType().FullName);
			Assert.Same(point, provider.ProviderPoint);
		}

		[Fact]
		public void LoadProductProvider_OfAClassThatIsNoProvider_Throws()
		{
			var point = new ProviderPoint(new ProviderEntry(TestsAssemblyPath, "Tests.Provider.ProviderTests+NotAProvider"));
			// A class that is found but is no provider throws rather than falling back.
			Assert.Throws<InvalidCastException>(() => point.LoadProductProvider());
		}

		[Fact]
		public void DefaultProvider_TakesItsAddressesFromTheSettings()
		{
			var settings = new ProviderSettings(new Dictionary<string, string>
			{
				{ "ServiceHomePage", "http://127.0.0.1:8080/" },
				{ "ProductUriSegmentName", "Second" }
			});
			var provider = new ProductProvider(settings);
			// DownloadPage is the home page with "download" appended. The pipe address carries the
			// segment name twice.
			Assert.Equal("http://127.0.0.1:8080/download", provider.ProductInfo.DownloadPage);
			Assert.Equal("net.pipe://localhost/Tortevik/net/Second/Config/Net.Tortevik.Second.Config", provider.CommunicationInfo.ConfigurationServiceAddress);
		}

		[Fact]
		public void SettingsPath_IsAWritableFolderNamedAfterProducerAndProduct()
		{
			IProductProvider provider = Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider;
			string path = provider.EnvironmentInfo.GetSettingsPath();
			Assert.EndsWith(Path.Combine(provider.ProductInfo.ProducerName, provider.ProductInfo.ProductName), path);
			string probe = Path.Combine(path, Guid.NewGuid().ToString("N"));
			// Writing and deleting a file shows the folder exists and can be written to.
			File.WriteAllText(probe, "x");
			File.Delete(probe);
		}

		[Fact]
		public void EveryLocalAddress_HasAPortOfItsOwn()
		{
			// With null settings the provider's default addresses are used.
			ICommunicationInfo info = new ProductProvider(new ProviderSettings(null)).CommunicationInfo;
			string[] addresses =
			{
				info.ConfigurationServiceAddress, info.AccountContentServiceAddress, info.ClientContentServiceAddress,
				info.ClientTraceServiceAddress, info.TraceServiceAddress, info.DownloadTraceServiceAddress,
				info.BackupLogServiceAddress, info.RestoreTraceServiceAddress, info.OAuth2SourceServiceAddress,
				info.ServiceProcessAddress, info.DesktopChannelAddress
			};
			// Each pipe address is mapped to a TCP port; two addresses sharing a port would lower
			// the distinct count.
			Assert.Equal(addresses.Length, addresses.Select(x => NetPipeAddressMap.ToTcp(new Uri(x)).Port).Distinct().Count());
		}
	}
}
