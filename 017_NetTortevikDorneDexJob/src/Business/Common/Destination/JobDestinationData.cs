/*
 * Pairs a destination configuration with the job-specific destination info.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Destination
{
    public class JobDestinationData
    {
        public IConfiguration Configuration { get; set; }
        public IJobDestinationInfo JobDestinationInfo { get; set; }
    }
}
