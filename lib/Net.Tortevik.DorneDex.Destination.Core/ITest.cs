using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Connection test of a destination.
    /// </summary>
    public interface ITest
    {
        IDestination Destination { get; }

        /// <param name="parameters">Settings of the test: "path" is the job folder to test.</param>
        /// <param name="jobContext">The job the destination would work for.</param>
        TestResult Run(Dictionary<string, string> parameters, IJobContext jobContext);
    }
}
