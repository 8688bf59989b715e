namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// A file or folder on a destination.
    /// </summary>
    public interface IDestinationItemInfo
    {
        DestinationItemType ItemType { get; }

        string Name { get; }
    }
}
