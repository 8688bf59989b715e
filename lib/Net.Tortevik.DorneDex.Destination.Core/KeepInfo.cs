using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public class KeepInfo : IKeepInfo, INotifyPropertyChanged
    {
        private int _keepMonths;
        private int _keepDays;

        public KeepInfo()
        {
        }

        /// <summary>
        /// Sets the fields directly, so no PropertyChanged is raised while constructing.
        /// </summary>
        public KeepInfo(int keepMonths, int keepDays)
        {
            _keepMonths = keepMonths;
            _keepDays = keepDays;
        }

        [XmlAttribute("KeepMonths")]
        public int KeepMonths
        {
            get => _keepMonths;
            set { if (_keepMonths != value) { _keepMonths = value; RaisePropertyChanged(nameof(KeepMonths)); } }
        }

        [XmlAttribute("KeepDays")]
        public int KeepDays
        {
            get => _keepDays;
            set { if (_keepDays != value) { _keepDays = value; RaisePropertyChanged(nameof(KeepDays)); } }
        }

        /// <summary>
        /// 0 months and 0 days means never expire: both methods then return null.
        /// </summary>
        private bool IsForever => KeepMonths == 0 && KeepDays == 0;

        public TimeSpan? GetTimeSpan()
        {
            if (IsForever)
            {
                return null;
            }
            DateTime now = DateTime.Now;
            // Months step back on the calendar, so the span depends on today: 1 month 10 days
            // taken on the 15th of a month that follows a 30-day month is 40 days.
            return now - now.AddMonths(-KeepMonths).AddDays(-KeepDays);
        }

        public DateTime? GetExpiration(DateTime date)
        {
            return IsForever ? (DateTime?)null : date.AddMonths(-KeepMonths).AddDays(-KeepDays);
        }

        public DateTime? GetExpirationUtc()
        {
            return GetExpiration(DateTime.UtcNow);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return $"Months: {KeepMonths}; Days: {KeepDays}";
        }
    }
}
