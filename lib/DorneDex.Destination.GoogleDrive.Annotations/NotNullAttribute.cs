using System;

namespace DorneDex.Destination.GoogleDrive.Annotations
{
    /// <summary>Marks a value that is never null. Read by code analysis only.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
