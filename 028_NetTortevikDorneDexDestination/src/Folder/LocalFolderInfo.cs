/*
 * Exposes a local directory as a folder item, reading its name and full path from the wrapped
 * DirectoryInfo and creating the folder attributes object on first access.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using System.IO;

namespace Net.Tortevik.DorneDex.Destination.Folder
{
  public class LocalFolderInfo : IDestinationFolderInfo
  {
    private IDestinationFolderAttributes _folderAttributes;

    public LocalFolderInfo(DirectoryInfo directoryInfo)
    {
      DirectoryInfo = directoryInfo;
    }

    public DestinationItemType ItemType => DestinationItemType.Folder;

    public string Name => DirectoryInfo.Name;

    public string Id => string.Empty;

    public IDestinationFolderAttributes FolderAttributes => _folderAttributes ?? (_folderAttributes = new LocalFolderAttributes(DirectoryInfo));

    public string Path => DirectoryInfo.FullName;

    internal DirectoryInfo DirectoryInfo { get; }

    /// <summary>
    /// Falls back to Name if reading the full path throws.
    /// </summary>
    public override string ToString()
    {
      try
      {
        return Path;
      }
      catch
      {
        return Name;
      }
    }
  }
}
