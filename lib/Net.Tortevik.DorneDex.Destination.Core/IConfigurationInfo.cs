namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// State of a configuration: whether it is complete enough to use, and what it allows.
    /// Covariant, so the info of a FolderConfiguration is an info of an IConfiguration.
    /// </summary>
    public interface IConfigurationInfo<out T> where T : class, IConfiguration
    {
        T Configuration { get; }

        bool IsSet { get; }

        /// <summary>
        /// Largest file the destination takes; null when it sets no limit.
        /// </summary>
        long? MaxFileSize { get; }
    }
}
