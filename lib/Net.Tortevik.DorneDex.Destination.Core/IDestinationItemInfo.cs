namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// A file or folder on a destination.
    /// </summary>
    public interface IDestinationItemInfo
    {
        DestinationItemType ItemType { get; }

        string Name { get; }

        /// <summary>
        /// Identity of the item on destinations that address items by id; empty elsewhere.
        /// </summary>
        string Id { get; }
    }
}
