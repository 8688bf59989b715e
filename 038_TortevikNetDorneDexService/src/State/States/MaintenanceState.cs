/*
 * Records how long the previous maintenance took and the date maintenance is next needed, both as
 * XML attributes that raise OnPropertyChanged only on an actual change.
 */
using System;
using System.Xml.Serialization;

namespace Tortevik.Net.DorneDex.Service.State.States
{
    public class MaintenanceState : BaseState
    {
        /// <summary>
        /// The backing fields use Cleanup names, while the properties and XML attributes use
        /// Maintenance names.
        /// </summary>
        private TimeSpan _PrevCleanupDuration;
        private DateTime? _NeedCleanupDate;

        #region props

        [XmlAttribute("PrevMaintenanceDuration")]
        public TimeSpan PrevMaintenanceDuration
        {
            get { return _PrevCleanupDuration; }
            set
            {
                if (_PrevCleanupDuration != value)
                {
                    _PrevCleanupDuration = value;
                    OnPropertyChanged(nameof(PrevMaintenanceDuration));
                }
            }
        }

        [XmlAttribute("NeedMaintenanceDate")]
        public DateTime? NeedMaintenanceDate
        {
            get { return _NeedCleanupDate; }
            set
            {
                // Null and a date compare as different, so clearing a set date notifies; null to
                // null does not.
                if (_NeedCleanupDate != value)
                {
                    _NeedCleanupDate = value;
                    OnPropertyChanged(nameof(NeedMaintenanceDate));
                }
            }
        }
        #endregion
    }
}
