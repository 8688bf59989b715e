/*
 * Turns a value into a bool by looking it up in a semicolon-separated converter parameter of
 * "Value:bool" items. When no item names the value, it falls back to a "#Default:bool" item. A
 * missing parameter, no match, or text that bool.TryParse rejects all give false.
 * RegistrationStatusToBoolConverter fixes T to RegistrationStatus.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DorneDex.Agent.Config.Controls
{
    public class EnumToBoolConverter<T> : IValueConverter
    {
        private const string DefaultItemPrefix = "#Default:";
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal;
            string str = parameter as string;
            if (string.IsNullOrEmpty(str))
            {
                retVal = false;
            }
            else
            {
                // The value must be a T, and any other type makes this cast throw.
                var val = (T)value;
                string strValPrefix = string.Format("{0}:", val);
                var items = str.Split(';');
                var theItem = items.FirstOrDefault(x => x.StartsWith(strValPrefix));
                if (!string.IsNullOrEmpty(theItem))
                {
                    var pair = theItem.Split(':');
                    var desiredValueStr = pair[1].Trim();
                    // bool.TryParse ignores case, so "true" and "TRUE" both give true, while text
                    // such as "yes" falls through to false.
                    if (!bool.TryParse(desiredValueStr, out retVal))
                    {
                        retVal = false;
                    }
                }
                else
                {
                    var defaultItem = items.FirstOrDefault(x => x.StartsWith(DefaultItemPrefix));
                    if (!string.IsNullOrEmpty(defaultItem))
                    {
                        var pair = defaultItem.Split(':');
                        var desiredValueStr = pair[1].Trim();
                        if (!bool.TryParse(desiredValueStr, out retVal))
                        {
                            retVal = false;
                        }
                    }
                    else
                    {
                        retVal = false;
                    }
                }
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always returns default(T), so the bound source gets no meaningful value back.
            return default(T);
        }
    }
}
