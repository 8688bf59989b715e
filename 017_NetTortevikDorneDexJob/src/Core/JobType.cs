namespace Net.Tortevik.DorneDex.Job.Core {
    /// <summary>
    /// An enum of job types.
    /// </summary>
    public enum JobType : byte {
        /// <summary>
        /// "Unknow value."
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// "Backup databases."
        /// </summary>
        Backup = 1,
        /// <summary>
        /// Maintenance
        /// </summary>
        Maintenance =2,
    }
}
