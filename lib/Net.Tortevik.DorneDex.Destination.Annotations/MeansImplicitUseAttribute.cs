using System;

namespace Net.Tortevik.DorneDex.Destination.Annotations
{
    /// <summary>
    /// Marks an attribute whose targets count as used, for code analysis.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class MeansImplicitUseAttribute : Attribute
    {
    }
}
