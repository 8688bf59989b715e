/*
 * Plugs blob storage into the destination framework: it supplies a display name and three factory
 * overrides, each passing this destination to a new storage connection, file handler or test
 * object.
 */
using Net.Tortevik.DorneDex.Destination.Core;

using Net.Tortevik.DorneDex.Client.Resources.Data;

namespace DorneDex.Destination.AzureStorage.Impl
{
	public class StorageDestination : DestinationBase
	{
		public StorageDestination(IConfiguration configuration)
			: base(configuration)
		{ }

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
