using System;

namespace Net.Tortevik.DorneDex.Destination.Annotations
{
    /// <summary>
    /// Marks a symbol that is used only by reflection or serialization, so code analysis does not
    /// report it as unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
