/*
 * Holds the command-line job executable's file name as a compile-time constant.
 */
namespace Net.Tortevik.DorneDex.Provider.Def
{
    public static class EnvironmentDefs
    {
        public const string CliFileName = "DorneDex.Job.Cli.exe";
    }
}
