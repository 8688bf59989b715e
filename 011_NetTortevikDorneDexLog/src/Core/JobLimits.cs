/*
 * The Obsolete attribute with its error flag set to true turns any use of JobLimits into a compile
 * error.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    [Obsolete("Use JobPermissions", true)]
    public class JobLimits : IJobLimits
    {
        public JobLimits(int? maxDatabases)
        {
            this.MaxDatabases = maxDatabases;
        }

        public int? MaxDatabases { get; private set; }
    }
}
