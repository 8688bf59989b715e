namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    /// <summary>
    /// Value 2 is skipped and Cli is 3, so never renumber these.
    /// </summary>
    public enum RunMode : byte
    {
        Manually = 0,
        Schedule = 1,
        Cli = 3
    }
}
