/*
 * Marker attribute with no members, allowed on methods and classes.
 */
using System;

namespace DorneDex.Agent.Config.Annotations
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute
    {
    }
}
