namespace Net.Tortevik.DorneDex.Tools
{
    /// <summary>
    /// Application type.
    /// </summary>
    public enum ApplicationType : byte
    {
        /// <summary>
        /// The application is DorneDex.
        /// </summary>
        DorneDex,

        /// <summary>
        /// The application is Prinora.
        /// </summary>
        Prinora
    }
}
