namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    /// <summary>
    /// Value 2 is skipped and Cli is 3, so never renumber these.
    /// </summary>
    public enum RunMode : byte
    {
        Manually = 0,
        Schedule = 1,
        /// <summary>The first run of a log-shipping restore job, which seeds the database.</summary>
        OnInit = 2,
        Cli = 3
    }
}
