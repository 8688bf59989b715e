namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// A file on a destination.
    /// </summary>
    public interface IDestinationFileInfo : IDestinationItemInfo
    {
        /// <summary>
        /// Identity of the file on destinations that address files by id (GetFileById); empty
        /// elsewhere.
        /// </summary>
        string Id { get; }

        long Length { get; }

        IDestinationFileAttributes FileAttributes { get; }
    }
}
