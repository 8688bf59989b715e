using System;

namespace DorneDex.Destination.GoogleDrive.Annotations
{
    /// <summary>
    /// Marks the method that raises PropertyChanged; the optional parameter names the property's
    /// parameter. Read by code analysis only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
