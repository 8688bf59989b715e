/*
 * Pairs a destination's configuration with the job's own settings for that destination.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class JobDestinationData
    {
        public IConfiguration Configuration { get; set; }
        public IJobDestinationInfo JobDestinationInfo { get; set; }
    }
}
