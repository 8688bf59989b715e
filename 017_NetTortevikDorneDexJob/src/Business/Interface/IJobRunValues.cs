/*
 * Values set during a run; here that is only the sub-folder name.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IJobRunValues
    {
        string SubFolder { get; set; }
    }
}
