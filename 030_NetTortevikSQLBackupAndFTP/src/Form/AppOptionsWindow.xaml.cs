/*
 * Options dialog that creates a fresh AppOptionsModel each time it is opened and loads the current
 * options into it. On OK it saves the options and compares the language with the one loaded. If
 * the language changed, it asks whether to restart the application to apply it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.AppOptions;
using Net.Tortevik.PRINORA.Context.Model.AppOptions.Language;
using Net.Tortevik.PRINORA.Context.Resources;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Net.Tortevik.SQLBackupAndFTP.Form {
    public partial class AppOptionsWindow : Window {
        private const string LanguageRestartPromptMessageKey = "Ui_LanguageRestartPromptMessage1";
        /// <summary>
        /// Activated fires on every focus gain; this flag limits model creation to once per showing
        /// and is reset on close.
        /// </summary>
        private bool _shown;
        /// <summary>
        /// Overwritten once options load; "en" only holds if no AppOptionsModel was ever assigned.
        /// </summary>
        private string _originalLanguageCode = "en";

        public AppOptionsWindow() {
            InitializeComponent();
        }

        private void AppOptionsWindow_OnActivated(object sender, EventArgs e) {
            if (_shown) {
                return;
            }

            DataContext = new AppOptionsModel();
            _shown = true;
        }

        private void AppOptionsWindow_OnClosed(object sender, EventArgs e) {
            _shown = false;
        }

        private void AppOptionsWindow_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (DesignerProperties.GetIsInDesignMode(this)) {
                return;
            }

            if (!(e.NewValue is AppOptionsModel context)) {
                return;
            }

            context.GetAppOptionsCommand.Execute(null);
            // Captured right after loading, so IsLanguageChanged compares the user's choice
            // against the stored setting.
            _originalLanguageCode = LanguageCultureHelper.ToCode(context.SelectedLanguage.Value);
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e) {
            var context = DataContext as AppOptionsModel;
            var optionsSavedSuccesfully = false;

            // A disabled password is cleared before saving so no stale password is stored with the
            // option off.
            if (context != null && !context.IsAppPasswordEnabled) {
                context.AppPassword = null;
            }

            try {
                // With no model the save is skipped but still counts as successful;
                // IsLanguageChanged then returns false, so the dialog just closes.
                context?.SetAppOptionsCommand.Execute(null);
                optionsSavedSuccesfully = true;
            } catch (Exception ex) {
                App.ShowErrorMessage(ex);
            }

            // The restart prompt appears only after a successful save, and only when the language
            // code differs ignoring case. Answering No keeps the process running and closes the
            // dialog normally.
            if (optionsSavedSuccesfully && IsLanguageChanged(context) && NeedRestartForLanguageChange(context)) {
                RestartApplication();
                return;
            }

            DialogResult = true;
        }

        private bool IsLanguageChanged(AppOptionsModel dataContext) {
            if(dataContext == null)
                return false;
            var newLanguageCode = LanguageCultureHelper.ToCode(dataContext.SelectedLanguage.Value);
            return !string.Equals(_originalLanguageCode, newLanguageCode, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the prompt in the newly selected language, so the user reads it in the language
        /// they picked. An unknown code falls back to the English culture, and a missing resource
        /// string falls back to the English text.
        /// </summary>
        private bool NeedRestartForLanguageChange(AppOptionsModel dataContext) {
            var newLanguageCode = LanguageCultureHelper.ToCode(dataContext.SelectedLanguage.Value);
            CultureInfo prevCulture;
            try {
                prevCulture = CultureInfo.GetCultureInfo(newLanguageCode);
            } catch (CultureNotFoundException) {
                prevCulture = CultureInfo.GetCultureInfo("en");
            }

            var productName = ProductProvider.ProductInfo.ProductName;
            var promptMessage = string.Format(Resource.ResourceManager.GetString(LanguageRestartPromptMessageKey, prevCulture)
                                              ?? Resource.ResourceManager.GetString(LanguageRestartPromptMessageKey,
                                                                                     CultureInfo.GetCultureInfo("en")),
                                              productName);
            // Yes is the default button, so pressing Enter accepts the restart.
            var result = MessageBox.Show(this,
                                         promptMessage,
                                         productName,
                                         MessageBoxButton.YesNo,
                                         MessageBoxImage.Question,
                                         MessageBoxResult.Yes);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// The new instance is started from the Exit handler, so it launches only after this
        /// instance has begun shutting down. A failed start is swallowed.
        /// </summary>
        private static void RestartApplication() {
            var appPath = Assembly.GetExecutingAssembly().Location;

            Application.Current.Exit += (_, _) => {
                try {
                    using (Process.Start(appPath)) {
                    }
                } catch {
                }
            };

            Application.Current.Shutdown();
        }
    }
}
