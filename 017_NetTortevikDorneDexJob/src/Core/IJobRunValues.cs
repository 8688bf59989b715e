/*
 * Carries one per-run value used when delivering to destinations: the subfolder name.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public interface IJobRunValues
    {
        string SubFolder { get; set; }
    }
}
