using System;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Credentials of a destination, stored apart from its other settings.
    /// </summary>
    public interface IDestinationAccessInfo : ICloneable
    {
    }
}
