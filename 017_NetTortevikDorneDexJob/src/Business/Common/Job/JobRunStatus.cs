namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    /// <summary>
    /// Byte values; Running is 0, so a fresh run defaults to running.
    /// </summary>
    public enum JobRunStatus : byte
    {
        Running = 0, Success = 1, Failed = 2,
        /// <summary>Not decided yet: the run goes on (the job's name for Running).</summary>
        Undetermined = Running
    }
}
