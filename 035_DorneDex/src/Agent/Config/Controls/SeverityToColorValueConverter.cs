/*
 * Maps a Severity to a Color: Message is green, Warning yellow, Error red, and anything else
 * transparent. The result is a Color struct, not a Brush.
 */
using DorneDex.Agent.Config.Model;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DorneDex.Agent.Config.Controls
{
    public class SeverityToColorValueConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var severity = (Severity) value;
            Color retVal;
            switch (severity)
            {
                case Severity.Message:
                    retVal = Colors.Green;
                    break;
                case Severity.Warning:
                    retVal = Colors.Yellow;
                    break;
                case Severity.Error:
                    retVal = Colors.Red;
                    break;
                // Other values, including ones not named in the enum, fall here rather than
                // throwing.
                default:
                    retVal = Colors.Transparent;
                    break;
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always Transparent, since there is no mapping back to a Severity.
            return Colors.Transparent;
        }
    }
}
