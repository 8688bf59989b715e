using System;

namespace Net.Tortevik.DorneDex.Job.Annotations
{
    /// <summary>Marks a value that may be null. Read by code analysis only.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
