namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// A file on a destination.
    /// </summary>
    public interface IDestinationFileInfo : IDestinationItemInfo
    {
        long Length { get; }

        IDestinationFileAttributes FileAttributes { get; }
    }
}
