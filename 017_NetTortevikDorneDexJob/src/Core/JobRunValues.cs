/*
 * Plain settable implementation of the per-run values, holding only the subfolder.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class JobRunValues: IJobRunValues
    {
        public string SubFolder { get; set; }
    }
}
