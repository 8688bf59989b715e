using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.AzureStorage2.Impl
{
	/// <summary>The Azure Storage destination (Azure.Storage.Blobs): builds its connection, file handler and test.</summary>
	public class StorageDestination : DestinationBase
	{
		/// <summary>
		/// Each factory below returns a new object bound to this destination. Nothing is cached
		/// here.
		/// </summary>
		public StorageDestination(IConfiguration configuration)
			: base(configuration)
		{
		}

		public override string Name => Strings.Dst_WindowsAzureStorageDestinationName;

		protected override IConnection DoCreateConnection()
		{
			return new StorageConnection(this);
		}

		protected override IFileHandler DoCreateFileHandler()
		{
			return new StorageFileHandler(this);
		}

		protected override ITest DoCreateTest()
		{
			return new StorageTest(this);
		}
	}
}
