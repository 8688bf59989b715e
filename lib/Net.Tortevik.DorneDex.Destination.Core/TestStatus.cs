namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Outcome of a destination connection test.
    /// </summary>
    public enum TestStatus
    {
        Ok = 0,
        Success = Ok,
        Failed = 1,
        /// <summary>Another test of the same destination was running.</summary>
        Busy = 2
    }
}
