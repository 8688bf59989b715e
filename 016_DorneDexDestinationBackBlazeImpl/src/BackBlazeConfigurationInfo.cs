/*
 * Reports the largest file size this destination accepts, taken from the B2 service constant,
 * while the rest of the info comes from the base class.
 */
using Net.Tortevik.Client.BackBlaze.Business.Defs;
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeConfigurationInfo : ConfigurationInfoBase<BackBlazeConfiguration>
    {
        public BackBlazeConfigurationInfo(BackBlazeConfiguration configuration)
            : base(configuration)
        {}

        protected override long? DoGetMaxFileSize()
        {
            return ServiceDefs.Const.MaxFileSize;
        }
    }
}
