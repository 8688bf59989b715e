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
        Prinora,

        /// <summary>
        /// The desktop application (the apps that sign the user in to a cloud destination).
        /// </summary>
        Desktop,

        /// <summary>
        /// The service's registration with cloud services (SQLBackupAndFTP's app).
        /// </summary>
        SQLBackupAndFtp
    }
}
