/*
 * Maps a script entry's command script type to a localized display name from the shared string
 * resources, with a generic name as the fallback.
 */
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Strings = Net.Tortevik.DorneDex.Client.Resources.Data.Strings;

namespace Net.Tortevik.DorneDex.Job.Core.Scripting.Ext
{
    public static class ScriptEntryExt
    {
        public static string GetScriptName(this IScriptEntry scriptEntry)
        {
            switch (scriptEntry.CommandScript.ScriptType)
            {
                case ScriptType.CommandLine:
                    return Strings.Job_CommandLineScriptName;
                case ScriptType.Sql:
                    return Strings.Job_SqlScriptName;
                // Any script type other than command line or SQL gets the unknown-script name
                // instead of an exception.
                default:
                    return Strings.Job_UnknownScriptName;
            }
        }
    }
}
