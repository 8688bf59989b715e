/*
 * Ties a B2 configuration to the parts the destination base class asks for. Each factory method
 * returns a connection, file handler or test bound to this destination, and the service name shown
 * to users comes from the localized string resources.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Client.Resources.Data;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeDestination : DestinationBase
    {
        public BackBlazeDestination(IConfiguration configuration)
            : base(configuration)
        {}

        public override string Name => Strings.Wc_BackBlazeServiceName;

        protected override IConnection DoCreateConnection()
        {
            return new BackBlazeConnection(this);
        }

        protected override IFileHandler DoCreateFileHandler()
        {
            return new BackBlazeFileHandler(this);
        }

        protected override ITest DoCreateTest()
        {
            var test = new BackBlazeTest(this);
            return test;
        }
    }
}
