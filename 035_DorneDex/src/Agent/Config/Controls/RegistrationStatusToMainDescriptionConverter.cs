/*
 * Maps a RegistrationStatus to a main description message from the product provider's message set.
 * In the designer it shows the enum name instead, so no provider lookup happens at design time.
 * Statuses the switch does not list, such as Unknown, leave the result as an empty string. The
 * conversion is one-way, and ConvertBack ignores its input.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Net.Tortevik.DorneDex.Defs.Context;
using System.Windows;
using DorneDex.Agent.Config.Model;
using ProductInfo = Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace DorneDex.Agent.Config.Controls
{
    public class RegistrationStatusToMainDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts empty so any status not handled below yields an empty description rather than
            // null.
            var retVal = string.Empty;
            var registrationStatus = (RegistrationStatus)value;
            // In design mode this returns the enum's name, for example "Registered", without
            // touching ProductInfo.ProductProvider.
            if (DesignTools.IsInDesign)
            {
                retVal = registrationStatus.ToString();
            }
            else
            {
                switch (registrationStatus)
                {
                    // Unregistered, Cancelled and Error all share the welcome text, so a failed or
                    // cancelled registration reads like a fresh start.
                    case RegistrationStatus.Unregistered:
                    case RegistrationStatus.Cancelled:
                    case RegistrationStatus.Error:
                        retVal = ProductInfo.ProductProvider.ProductMessages.MainDescriptionWelcome;
                        break;
                    // InProgress gets its own progress text here, although the main text converter
                    // groups it with the not-connected states.
                    case RegistrationStatus.InProgress:
                        retVal = ProductInfo.ProductProvider.ProductMessages.MainDescriptionProgress;
                        break;
                    case RegistrationStatus.Registered:
                        retVal = ProductInfo.ProductProvider.ProductMessages.MainDescriptionRegistered;
                        break;
                    case RegistrationStatus.Loading:
                        retVal = ProductInfo.ProductProvider.ProductMessages.MainDescriptionLoading;
                        break;
                    case RegistrationStatus.Updating:
                        retVal = ProductInfo.ProductProvider.ProductMessages.MainDescriptionUpdating;
                        break;
                    case RegistrationStatus.UpdateCancelled:
                        retVal = ProductInfo.ProductProvider.ProductMessages.MainDescriptionUpdateCancelled;
                        break;
                    case RegistrationStatus.UpdateError:
                        retVal = ProductInfo.ProductProvider.ProductMessages.MainDescriptionUpdateError;
                        break;
                    case RegistrationStatus.Removing:
                        retVal = ProductInfo.ProductProvider.ProductMessages.MainDescriptionRemoving;
                        break;
                    case RegistrationStatus.NtServiceOffline:
                        retVal = ProductInfo.ProductProvider.ProductMessages.MainDescriptionNtServiceOffline;
                        break;
                }
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns Unknown whatever the input, since a message cannot be mapped back to a
            // status.
            return RegistrationStatus.Unknown;
        }
    }
}
