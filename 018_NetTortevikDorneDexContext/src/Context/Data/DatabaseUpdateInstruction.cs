/*
 * Holds a database version number together with a StopOnError flag.
 */
namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    public class DatabaseUpdateInstruction
    {
        public int Version { get; set; }
        public bool StopOnError { get; set; }
    }
}
