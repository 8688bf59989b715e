/*
 * Turns an enum value into a Visibility by looking it up in a semicolon-separated converter
 * parameter of "Value:Visibility" items, falling back to a "#Default:Visibility" item. The generic
 * base does all the parsing, and the two derived converters only fix T. A missing parameter, no
 * matching item, or text that Enum.TryParse rejects all yield Visible.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DorneDex.Agent.Config.Controls
{
    public class EnumToVisibilityConverter<T> : IValueConverter where T : struct, IConvertible
    {
        private const string DefaultItemPrefix = "#Default:";
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility retVal;
            string str = parameter as string;
            if (string.IsNullOrEmpty(str))
            {
                retVal = Visibility.Visible;
            }
            else
            {
                // The value must be a boxed T, and any other type makes this cast throw.
                var val = (T) value;
                // The colon is part of the prefix, so "True:" matches the item "True:Collapsed"
                // but not a longer name that merely starts with "True". Matching is
                // case-sensitive.
                string strValPrefix = string.Format("{0}:", val);
                var items = str.Split(';');
                var theItem = items.FirstOrDefault(x => x.StartsWith(strValPrefix));
                if (!string.IsNullOrEmpty(theItem))
                {
                    // Example: for value true and parameter "True:Collapsed;#Default:Visible",
                    // pair[1] is "Collapsed" and the result is Collapsed.
                    var pair = theItem.Split(':');
                    var desiredVisibilityStr = pair[1].Trim();
                    if (!Enum.TryParse(desiredVisibilityStr, out retVal))
                    {
                        retVal = Visibility.Visible;
                    }
                }
                else
                {
                    // The default item is checked only when no item names the value.
                    var defaultItem = items.FirstOrDefault(x => x.StartsWith(DefaultItemPrefix));
                    if (!string.IsNullOrEmpty(defaultItem))
                    {
                        var pair = defaultItem.Split(':');
                        var desiredVisibilityStr = pair[1].Trim();
                        if (!Enum.TryParse(desiredVisibilityStr, out retVal))
                        {
                            retVal = Visibility.Visible;
                        }
                    }
                    else
                    {
                        retVal = Visibility.Visible;
                    }
                }
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the default of T (false for bool) whatever the input.
            return new T();
        }
    }

    public class BoolToVisibilityValueConverter : EnumToVisibilityConverter<bool>
    {
    }
}
