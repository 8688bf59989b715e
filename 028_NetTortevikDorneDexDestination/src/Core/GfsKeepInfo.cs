/*
 * Holds retention settings for weekly, monthly and yearly tiers, each an on/off flag plus a count,
 * with the yearly tier also carrying an anchor month. Every settable property is written as an XML
 * attribute and raises PropertyChanged only when its value actually changes, so bound views
 * refresh without redundant events. IsAnyTierEnabled is computed from the stored values and never
 * raises its own notification.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    public class GfsKeepInfo : IGfsKeepInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Counts start at 1 while the enabled flags start false, so a fresh instance has every
        /// tier off. No setter enforces a range.
        /// </summary>
        private int _weeklyWeeks = 1;     
        private int _monthlyMonths = 1;   
        private int _yearlyYears = 1;     
        private int _yearlyAnchorMonth = 1; 
        private bool _weeklyEnabled;
        [XmlAttribute("WeeklyEnabled")]
        public bool WeeklyEnabled 
        {
            get => _weeklyEnabled;
            // The inequality check means assigning the current value raises no event.
            set { if (_weeklyEnabled != value) { _weeklyEnabled = value; RaisePropertyChanged("WeeklyEnabled"); } }
        }

        [XmlAttribute("WeeklyWeeks")]
        public int WeeklyWeeks 
        { 
            get => _weeklyWeeks;
            set { if (_weeklyWeeks != value) { _weeklyWeeks = value; RaisePropertyChanged("WeeklyWeeks"); } }
        }

        private bool _monthlyEnabled;
        [XmlAttribute("MonthlyEnabled")]
        public bool MonthlyEnabled 
        {
            get => _monthlyEnabled;
            set { if (_monthlyEnabled != value) { _monthlyEnabled = value; RaisePropertyChanged("MonthlyEnabled"); } }
        }

        [XmlAttribute("MonthlyMonths")]
        public int MonthlyMonths 
        { 
            get => _monthlyMonths;
            set { if (_monthlyMonths != value) { _monthlyMonths = value; RaisePropertyChanged("MonthlyMonths"); } }
        }

        private bool _yearlyEnabled;
        [XmlAttribute("YearlyEnabled")]
        public bool YearlyEnabled 
        {
            get => _yearlyEnabled;
            set { if (_yearlyEnabled != value) { _yearlyEnabled = value; RaisePropertyChanged("YearlyEnabled"); } }
        }

        [XmlAttribute("YearlyYears")]
        public int YearlyYears 
        { 
            get => _yearlyYears;
            set { if (_yearlyYears != value) { _yearlyYears = value; RaisePropertyChanged("YearlyYears"); } }
        }

        [XmlAttribute("YearlyAnchorMonth")]
        public int YearlyAnchorMonth 
        { 
            get => _yearlyAnchorMonth;
            set { if (_yearlyAnchorMonth != value) { _yearlyAnchorMonth = value; RaisePropertyChanged("YearlyAnchorMonth"); } }
        }

        /// <summary>
        /// A tier counts only when enabled with a positive count: WeeklyEnabled true with
        /// WeeklyWeeks 0 and the rest off gives false. Being get-only, XmlSerializer skips it.
        /// </summary>
        public bool IsAnyTierEnabled => (WeeklyEnabled && WeeklyWeeks > 0) || (MonthlyEnabled && MonthlyMonths > 0) || (YearlyEnabled && YearlyYears > 0);

        public event PropertyChangedEventHandler PropertyChanged;

        [Annotations.NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // Defaults render as "W:False/1, M:False/1, Y:False/1/1".
            return $"W:{WeeklyEnabled}/{WeeklyWeeks}, M:{MonthlyEnabled}/{MonthlyMonths}, Y:{YearlyEnabled}/{YearlyYears}/{YearlyAnchorMonth}";
        }
    }
}
