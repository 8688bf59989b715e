/*
 * Holds one destination, built from a job destination's configuration in the constructor, together
 * with that job destination's info. Dispose clears both references, and any later read of
 * Destination throws ObjectDisposedException.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;


namespace Net.Tortevik.DorneDex.Job.Core
{
    class DestinationBackupHelper : IDisposable
    {
        public DestinationBackupHelper(JobDestinationData jobDestinationData)
        {
            JobDestinationInfo = jobDestinationData.JobDestinationInfo;
            _destination = jobDestinationData.Configuration.CreateDestination();
        }

        public IJobDestinationInfo JobDestinationInfo { get; private set; }
        public IDestination Destination => _destination ?? throw new ObjectDisposedException("Destination");
        public void Dispose()
        {
            // The fields are cleared before the captured instance is disposed, so a second Dispose
            // finds null and does nothing.
            var disposable = _destination;
            JobDestinationInfo = null;
            _destination = null;
            disposable?.Dispose();
        }

        #region Locals

        private IDestination _destination;

        #endregion
    }
}
