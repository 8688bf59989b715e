namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Kind of an item found on a destination.
    /// </summary>
    public enum DestinationItemType
    {
        Unknown = 0,
        File = 1,
        Folder = 2
    }
}
