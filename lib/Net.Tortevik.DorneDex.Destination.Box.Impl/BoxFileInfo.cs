using Net.Tortevik.Client.Box.Core.Provider.Model;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Box.Impl
{
	/// <summary>A file stored in Box: its id, name, length, SHA-1 and times.</summary>
	public class BoxFileInfo : IDestinationFileInfo
	{
		/// <summary>
		/// item must not be null; every field is read from it once, here.
		/// </summary>
		public BoxFileInfo(BoxItem item)
		{
			Id = item.Id;
			Name = item.Name;
			Length = item.Size;
			Sha1Hash = item.Sha1;
			// Box's creation and change times are passed on as given.
			FileAttributes = new BoxItemAttributes(item.CreatedAt, item.ModifiedAt);
		}

		public string Id { get; }

		public DestinationItemType ItemType => DestinationItemType.File;

		public string Name { get; }

		public long Length { get; }

		public string Sha1Hash { get; }

		public IDestinationFileAttributes FileAttributes { get; }

		public override string ToString() => $"{Id} \"{Name}\" ({Length})";
	}
}
