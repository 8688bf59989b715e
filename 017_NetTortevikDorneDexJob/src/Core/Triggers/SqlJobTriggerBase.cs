/*
 * Serves as the abstract base for job triggers, holding the trigger's id, order, optional timeout
 * and wait-for-complete flag. Each settable property raises PropertyChanged only when its value
 * actually changes. Run forwards straight to the subclass's DoRun.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Newtonsoft.Json;

namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    /// <summary>
    /// Provides common features and initialization for all job triggers.
    /// </summary>
    public abstract class SqlJobTriggerBase : IJobTrigger, INotifyPropertyChanged
    {
        //ReSharper disable once InconsistentNaming
        private long _triggerId;
        
        //ReSharper disable once InconsistentNaming
        private byte _ord;

        //ReSharper disable once InconsistentNaming
        private TimeSpan? _timeout;

        //ReSharper disable once InconsistentNaming
        private bool _waitForComplete;

        /// <summary>
        /// Rejecting a null jobInfo here means JobInfo is never null for any subclass.
        /// </summary>
        protected SqlJobTriggerBase(IJobInfo jobInfo)
        {
            if (jobInfo == null)
                throw new ArgumentNullException(nameof(jobInfo));

            JobInfo = jobInfo;
        }

        public long TriggerId
        {
            get => _triggerId;
            set
            {
                // Assigning the current value again is a no-op and raises no event, so listeners
                // are told only of real changes.
                if (_triggerId != value)
                {
                    _triggerId = value;
                    RaisePropertyChanged(nameof(TriggerId));
                }
            }
        }

        public byte Ord
        {
            get => _ord;
            set 
            {
                if (_ord != value)
                {
                    _ord = value;
                    RaisePropertyChanged(nameof(Ord));
                }
            }
        }
        
        /// <summary>
        /// This is not virtual, so every trigger derived from this base reports type id 1.
        /// </summary>
        public short TriggerTypeId => 1;

        /// <summary>
        /// Left out of JSON serialization, while the scalar settings below are serialized.
        /// </summary>
        [JsonIgnore]
        public IJobInfo JobInfo { get; }

        [XmlAttribute("Timeout")]
        [XmlDefaultValue(null)]
        public TimeSpan? Timeout 
        {
            get => _timeout;
            set 
            {
                // The lifted comparison treats null and any value as different and two nulls as
                // equal, so null to null raises nothing.
                if (_timeout != value)
                {
                    _timeout = value;
                    RaisePropertyChanged(nameof(Timeout));
                }
            }
        }

        [XmlAttribute("WaitForComplete")]
        public bool WaitForComplete
        {
            get => _waitForComplete;
            set
            {
                if (_waitForComplete != value)
                {
                    _waitForComplete = value;
                    RaisePropertyChanged(nameof(WaitForComplete));
                }
            }
        }

        public void Run(IJob job, IJobRunInfo jobRunInfo, IJobRunReport jobRunReport)
        {
            // No checks or handling happen here, so any exception from DoRun reaches the caller
            // unchanged.
            DoRun(job, jobRunInfo, jobRunReport);
        }

        protected abstract void DoRun(IJob job, IJobRunInfo jobRunInfo, IJobRunReport jobRunReport);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
