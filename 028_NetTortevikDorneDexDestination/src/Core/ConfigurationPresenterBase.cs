/*
 * Holds the configuration it is given at construction, and forwards the public CreateName and
 * GetDisplayName calls to abstract methods that each subclass implements.
 */
namespace Net.Tortevik.DorneDex.Destination.Core
{
    public abstract class ConfigurationPresenterBase : IConfigurationPresenter
    {
        public IConfiguration Configuration { get; }

        public string CreateName()
        {
            return DoCreateName();
        }

        protected abstract string DoCreateName();

        public string GetDisplayName(IJobDestinationInfo jobDestinationInfo)
        {
            return DoGetDisplayName(jobDestinationInfo);
        }

        protected abstract string DoGetDisplayName(IJobDestinationInfo jobDestinationInfo);

        protected ConfigurationPresenterBase(IConfiguration configuration)
        {
            Configuration = configuration;
        }
    }
}
