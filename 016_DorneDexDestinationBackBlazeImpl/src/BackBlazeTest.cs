/*
 * Ties the shared TestBase behaviour to a given destination without adding logic.
 */
using Net.Tortevik.DorneDex.Destination.Core;

namespace DorneDex.Destination.BackBlaze.Impl
{
    public class BackBlazeTest : TestBase
    {
        #region Constructors

        public BackBlazeTest(IDestination destination) : base(destination)
        {
        }

        #endregion Constructors
    }
}
