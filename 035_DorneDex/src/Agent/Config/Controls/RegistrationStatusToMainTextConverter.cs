/*
 * Maps a RegistrationStatus to the main heading text, choosing connected, not-connected or offline
 * wording. Unless the parameter says otherwise, it also inserts the product version. The version
 * comes from a lazily loaded, per-instance cache filled from AgentSettings.GetProductVersionSimple
 * under a lock. Failures while obtaining or formatting the version are swallowed and give an empty
 * version string, so the text is still shown.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Net.Tortevik.DorneDex.Client.Resources;
using Net.Tortevik.DorneDex.Defs.Context;
using Net.Tortevik.DorneDex.Defs.Model;
using DorneDex.Agent.Config.Model;
using ProductInfo = Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using AgentSettings = DorneDex.Agent.Config.Model.AgentSettings;

namespace DorneDex.Agent.Config.Controls
{
    public class RegistrationStatusToMainTextConverter : IValueConverter
    {
        /// <summary>
        /// Marked volatile so that the unlocked null check in ProductVersion sees a value written
        /// under the lock by another thread.
        /// </summary>
        private volatile ProductVersion _productVersion;
        private readonly object _syncRoot;

        public RegistrationStatusToMainTextConverter()
        {
            _syncRoot = new object();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var retVal = string.Empty;
            var registrationStatus = (RegistrationStatus)value;
            // A missing parameter means include the version. The markup passes the parameter as
            // the string "False"; a boxed bool is read the same way.
            var needProductName = parameter == null || System.Convert.ToBoolean(parameter);
            string productVersion;
            if (needProductName)
            {
                // Any exception from loading the version or from ToString, including one caused by
                // a null version, leaves productVersion empty.
                try
                {
                    productVersion = ProductVersion.ToString();
                }
                catch (Exception)
                {
                    productVersion = string.Empty;
                }
            }
            else
            {
                productVersion = string.Empty;
            }
            switch (registrationStatus)
            {
                // The version string is passed into both the not-connected and connected messages,
                // but the offline message takes none, so it never shows a version.
                case RegistrationStatus.Unregistered:
                case RegistrationStatus.InProgress:
                case RegistrationStatus.Cancelled:
                case RegistrationStatus.Error:
                    retVal = ProductInfo.ProductProvider.ProductMessages.MainTextNotConnected(productVersion);
                    break;
                case RegistrationStatus.Loading:
                case RegistrationStatus.Registered:
                case RegistrationStatus.Updating:
                case RegistrationStatus.UpdateCancelled:
                case RegistrationStatus.UpdateError:
                case RegistrationStatus.Removing:
                    retVal = ProductInfo.ProductProvider.ProductMessages.MainTextConnected(productVersion);
                    break;
                case RegistrationStatus.NtServiceOffline:
                    retVal = ProductInfo.ProductProvider.ProductMessages.MainTextOffline;
                    break;
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return RegistrationStatus.Unknown;
        }

        protected ProductVersion ProductVersion {
            get { 
                // Double-checked locking: the first check skips the lock once a value is loaded,
                // and the second stops two threads that both saw null from both loading. If the
                // call returns null, the field stays null and the next read tries again.
                if (_productVersion == null)
                {
                    lock (_syncRoot)
                    {
                        if (_productVersion == null)
                        {
                            _productVersion = AgentSettings.GetProductVersionSimple();
                        }
                    }
                }
                return _productVersion;
            }
        }

    }
}
