using System;
using System.Globalization;
using System.Windows.Data;

namespace DorneDex.Agent.Config.Controls
{
    /// <summary>
    /// Formats the date with the binding culture's date format object, which yields its general
    /// date-time pattern.
    /// </summary>
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dt = (DateTime)value;
            var retVal = dt.ToString(culture.DateTimeFormat);
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;
            // An empty or null string maps back to DateTime.MinValue. Parsing uses the binding
            // culture, the same one used for formatting.
            var dt = string.IsNullOrEmpty(str) ? DateTime.MinValue : DateTime.Parse(str, culture.DateTimeFormat);
            return dt;
        }
    }
}
