using Net.Tortevik.Client.YandexDisk.Business.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.YandexDisk.Impl
{
	/// <summary>A file on the disk: its disk path (which is its id), name, length, MD5 and times.</summary>
	public class YDFileInfo : IDestinationFileInfo
	{
		public YDFileInfo(YDResource resource)
		{
			Id = resource.Path;
			Name = resource.Name;
			Length = resource.Size;
			Md5Hash = resource.Md5;
			FileAttributes = new YDItemAttributes(resource.Created, resource.Modified);
		}

		/// <summary>The disk's path of the file ("disk:/a/b.bak").</summary>
		public string Id { get; }

		public DestinationItemType ItemType => DestinationItemType.File;

		public string Name { get; }

		public long Length { get; }

		public string Md5Hash { get; }

		public IDestinationFileAttributes FileAttributes { get; }

		public override string ToString() => $"{Id} ({Length})";
	}
}
