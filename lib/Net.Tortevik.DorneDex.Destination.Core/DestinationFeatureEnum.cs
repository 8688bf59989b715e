using System;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// What a destination can do beyond storing files.
    /// </summary>
    [Flags]
    public enum DestinationFeatureEnum
    {
        None = 0,
        /// <summary>Files can be searched with a mask such as "*.bak".</summary>
        SearchByMask = 1,
        /// <summary>Files can be kept in folders.</summary>
        FolderSupported = 2
    }
}
