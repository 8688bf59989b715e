/*
 * Script kinds, byte-backed: command line is 0, SQL is 1.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Scripting
{
    public enum ScriptType : byte
    {
        CommandLine = 0,
        Sql = 1,
    }
}
