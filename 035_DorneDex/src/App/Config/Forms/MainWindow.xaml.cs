/*
 * Code-behind for the main window. The constructor restores the saved position, or centers the
 * window on the primary screen. Loaded and SizeChanged keep the window inside that screen. The
 * first activation starts the NtService watch and Closed stops it. Closing may first show a modal
 * close-request dialog, then saves the position. The Cancel command goes to the focused content's
 * own CancelCommand, or else to the machine-name editor.
 */
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using NLog;
using DorneDex.App.Config.Properties;
using DorneDex.App.Config.Tools;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Registration;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace DorneDex.App.Config.Forms {
    public partial class MainWindow : Window {
        #region Fields
        /// <summary>
        /// Set on the first activation so StartWatchAsync runs once, and checked in Window_Closed
        /// so StopWatchAsync runs only when a watch was started.
        /// </summary>
        private bool _shown = false;
        #endregion

        #region Ctors
        public MainWindow() {
            InitializeComponent();
            // Runs after InitializeComponent so the XAML Width and Height are set, which the
            // centering fallback needs.
            LoadPosition();
        }
        #endregion

        #region Window Methods
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // ActualWidth and ActualHeight are only meaningful once the window is laid out, so
            // clamping waits until Loaded.
            FitPosition();
        }

        private void Window_Activated(object sender, EventArgs e) {
            // Activated fires every time the window regains focus, so the flag limits this to the
            // first time.
            if (!_shown) {
                if (DataContext is AppModel context) {
                    context.NtService.StartWatchAsync();
                }
                else {
                    throw new InvalidOperationException($"Ivalid DataContext: \"{DataContext}\".");
                }
                _shown = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            // The dialog is considered only when no close status is set (a non-AppModel
            // DataContext counts as None) and a connected-close message exists; the
            // MainWindowCloseRequest setting then decides, with true passed as the last argument.
            if ((DataContext is AppModel context ? context.CloseStatus.Value : AppCloseStatus.None) == AppCloseStatus.None && !string.IsNullOrEmpty(ProductProvider.ProductMessages.ConnectedCloseMessage)) {
                Settings config = Settings.Default;
                if (ConfigurationTools.TryGetValue(config => config.MainWindowCloseRequest, config, true)) {
                    try {
                        MainCloseRequestWindow window = new MainCloseRequestWindow { Owner = this };
                        // Opened modally and owned by this window; if opening fails the error is
                        // only logged and closing continues.
                        window.ShowDialog();
                    }
                    catch (Exception exc) {
                        Log.Warn(exc, "{0}. Can't open info window: \"{1}\".", nameof(Window_Closing), nameof(MainCloseRequestWindow));
                    }
                }
            }
            // Reached on every close path, including when the dialog was skipped or failed.
            SavePosition();
        }

        private void Window_Closed(object sender, EventArgs e) {
            if (_shown) {
                if (DataContext is AppModel context) {
                    context.NtService.StopWatchAsync();
                }
                else {
                    throw new InvalidOperationException($"Ivalid DataContext: \"{DataContext}\".");
                }
                _shown = false;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            FitPosition();
        }
        #endregion

        #region Command Methods
        private void CancelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            if (DataContext is AppModel context) {
                // Enabled only while the machine or license is being edited and a machine-name
                // editor exists.
                e.CanExecute = context.Machine.RegistrationStatus.Value == RegistrationStatus.EditMachineOrLicenseOrClose && context.Machine.MachineNameEdit != null;
            }
            else {
                e.CanExecute = false;
            }
        }

        private void CancelCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            // CanExecute enables the command only for an AppModel DataContext, so the cast is not
            // null-checked here.
            AppModel context = DataContext as AppModel;
            if (context.Machine.RegistrationStatus.Value == RegistrationStatus.EditMachineOrLicenseOrClose) {
                // Content holding keyboard focus gets the first chance, through a RoutedCommand in
                // its resources named "CancelCommand"; only otherwise is the machine-name edit
                // cancelled.
                if (MainSpaceContentControl.Content is FrameworkElement content && content.IsKeyboardFocusWithin) {
                    if (content.Resources["CancelCommand"] is RoutedCommand contentCommand) {
                        contentCommand.Execute(null, null);
                        e.Handled = true;
                        return;
                    }
                }
                if (context.Machine.MachineNameEdit is { } machineNameEdit) {
                    machineNameEdit.CancelCommand.Execute(null);
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region Position Methods
        private void SavePosition() {
            Logger log = Log;
            log.Debug($"{nameof(SavePosition)}. Begin.");
            Settings? config = null;
            try {
                config = Settings.Default;
                // Only Left and Top are stored; size comes from XAML on each start.
                config.MainWindowLeft = Left;
                config.MainWindowTop = Top;
                config.Save();
            }
            catch (ConfigurationErrorsException exc) {
                log.Warn(exc, $"{nameof(SavePosition)}. Configuration error. Reset the configuration.");
                // config is still null if reading Settings.Default itself threw.
                ConfigurationTools.ResetConfiguration(config, exc);
            }
            catch (Exception exc) {
                log.Warn(exc, nameof(SavePosition));
            }
            log.Debug($"{nameof(SavePosition)}. Return.");
        }

        private void LoadPosition() {
            // Turns a failed settings read into NaN, which setValue treats as "no saved value".
            double getOption(Func<double> getFunc) {
                try {
                    return getFunc();
                }
                catch (Exception) {
                    return double.NaN;
                }
            }
            void setValue(Action<double> setValueAction, Action setDefaultAction, double value) {
                if (double.IsNaN(value)) {
                    setDefaultAction();
                }
                else {
                    setValueAction(value);
                }
            }
            Logger log = Log;
            log.Debug($"{nameof(LoadPosition)}. Begin.");
            Settings? config = null;
            try {
                config = Settings.Default;
                // No saved Left gives centering: with a 1920-wide primary screen and Width 800,
                // Left = 960 - 400 = 560.
                setValue(setValueAction: x => Left = x, setDefaultAction: () => Left = SystemParameters.PrimaryScreenWidth / 2 - Width / 2, value: getOption(() => config.MainWindowLeft));
                setValue(setValueAction: x => Top = x, setDefaultAction: () => Top = SystemParameters.PrimaryScreenHeight / 2 - Height / 2, value: getOption(() => config.MainWindowTop));
            }
            catch (ConfigurationErrorsException exc) {
                log.Warn(exc, $"{nameof(LoadPosition)}. Configuration error. Reset the configuration.");
                ConfigurationTools.ResetConfiguration(config, exc);
            }
            catch (Exception exc) {
                log.Warn(exc, nameof(LoadPosition));
            }
            log.Debug($"{nameof(LoadPosition)}. Return.");
        }

        private void FitPosition() {
            // A window too far right is pulled back: screen 1920, Left 1500, ActualWidth 600 gives
            // 2100 > 1920, so Left = 1320; a window wider than the screen goes to 0.
            if (Left + ActualWidth > SystemParameters.PrimaryScreenWidth) {
                Left = Math.Max(SystemParameters.PrimaryScreenWidth - ActualWidth, 0);
            }
            // Also catches negative positions from saved settings or other monitors.
            if (Left < 0) {
                Left = 0;
            }
            if (Top + ActualHeight > SystemParameters.PrimaryScreenHeight) {
                Top = Math.Max(SystemParameters.PrimaryScreenHeight - ActualHeight, 0);
            }
            if (Top < 0) {
                Top = 0;
            }
        }
        #endregion

        #region Other
        /// <summary>
        /// Fetched on every access rather than cached; SavePosition and LoadPosition copy it to a
        /// local once.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
        #endregion
    }
}
