/*
 * Treats a script as empty when it is null, has no Text, or every Text entry is blank.
 */
using System.Linq;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
    public static class ICommandScriptExtension
    {
        public static bool IsEmpty(this ICommandScript commandScript)
        {
            return !(commandScript?.Text?.Where(p => !string.IsNullOrWhiteSpace(p)).Any() ?? false);
        }
    }
}
