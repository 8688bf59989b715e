using System;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Creation and last-change times of a remote file; the DateTime kind is left to each
    /// implementation.
    /// </summary>
    public interface IDestinationFileAttributes
    {
        DateTime CreatedDateTime { get; }

        DateTime UpdatedDateTime { get; }
    }
}
