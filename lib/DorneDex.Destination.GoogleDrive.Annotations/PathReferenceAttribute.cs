using System;

namespace DorneDex.Destination.GoogleDrive.Annotations
{
    /// <summary>
    /// Marks a parameter or property that holds a path to a file or folder, relative to
    /// BasePath when one is given; the MVC view attributes derive from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class PathReferenceAttribute : Attribute
    {
        public PathReferenceAttribute()
        {
        }

        public PathReferenceAttribute(string basePath)
        {
            BasePath = basePath;
        }

        public string BasePath { get; private set; }
    }
}
