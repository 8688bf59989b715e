namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Names a configuration for the user.
    /// </summary>
    public interface IConfigurationPresenter
    {
        IConfiguration Configuration { get; }

        /// <summary>
        /// A default name for a new configuration.
        /// </summary>
        string CreateName();

        string GetDisplayName(IJobDestinationInfo jobDestinationInfo);
    }
}
