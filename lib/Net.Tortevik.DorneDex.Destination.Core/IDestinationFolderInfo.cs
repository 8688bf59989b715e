namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// A folder on a destination.
    /// </summary>
    public interface IDestinationFolderInfo : IDestinationItemInfo
    {
        string Path { get; }

        IDestinationFolderAttributes FolderAttributes { get; }
    }
}
