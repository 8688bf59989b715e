/*
 * Keeps a WPF PasswordBox's Password in step with an attached SecureString property so the
 * password can be data-bound. The property's change callback pushes each bound value into the box.
 * The first time the property leaves its sentinel default, the callback subscribes through weak
 * events to PasswordChanged or LostFocus, picked from the binding's trigger, and to Unloaded. The
 * password handler copies the typed text back as a new SecureString and updates the binding
 * source. Unloading the box, or resetting the property to the sentinel, drops those subscriptions
 * again.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorneDex.App.Context.Tools;

namespace DorneDex.App.Config.Controls.Extensions
{
    public static class PasswordBoxExtesions
    {
        private const string SecurePasswordPropertyName = "SecurePassword";
        /// <summary>
        /// Sentinel default for the attached property, created in the metadata below. An old value
        /// equal to it marks the first real assignment, which is when the handlers get attached.
        /// </summary>
        private static readonly object UnsetPassword;

        private static void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;

            string password = box.Password;
            string securePass = StringTools.ToPlainString(GetSecurePassword(box));
            // Comparing plain text stops a loop: when the property callback writes Password,
            // PasswordChanged fires again, but the two values then match, so no source update
            // follows.
            if (password != securePass)
            {
                SetSecurePassword(box, StringTools.ToSecureString(password));
                // UpdateSource pushes the new value whatever the binding's trigger is, because
                // this handler already runs at the moment chosen from that trigger.
                box.GetBindingExpression(SecurePasswordProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Removes all three weak subscriptions when the box is unloaded.
        /// </summary>
        private static void PasswordBox_Unloaded(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;
            if (box != null)
            {
                WeakEventManager<PasswordBox, RoutedEventArgs>
                .RemoveHandler(box, "PasswordChanged", PasswordBox_OnPasswordChanged);
                WeakEventManager<PasswordBox, RoutedEventArgs>
                    .RemoveHandler(box, "LostFocus", PasswordBox_OnPasswordChanged);
                WeakEventManager<PasswordBox, RoutedEventArgs>
                    .RemoveHandler(box, "Unloaded", PasswordBox_Unloaded);
            }
        }

        public static SecureString GetSecurePassword(DependencyObject obj)
        {
            return (SecureString)obj.GetValue(SecurePasswordProperty);
        }

        public static void SetSecurePassword(
            DependencyObject obj, SecureString value)
        {
            obj.SetValue(SecurePasswordProperty, value);
        }

        public static readonly DependencyProperty SecurePasswordProperty =
            DependencyProperty.RegisterAttached(SecurePasswordPropertyName,
            typeof(object), typeof(PasswordBoxExtesions),
            new FrameworkPropertyMetadata
            {
                PropertyChangedCallback = (s, e) =>
                {
                    var pwBox = s as PasswordBox;
                    if (pwBox != null) {
                        // Only the first change away from the sentinel attaches handlers, so later
                        // values do not add duplicate subscriptions.
                        if (e.OldValue == UnsetPassword)
                        {
                            var updateSourceTrigger = pwBox.GetBindingExpression(SecurePasswordProperty).ParentBinding;
                            // Default counts as two-way here because the metadata sets
                            // BindsTwoWayByDefault. OneWay or OneTime bindings get no input
                            // handler, only the Unloaded one.
                            if (updateSourceTrigger.Mode == BindingMode.TwoWay || updateSourceTrigger.Mode == BindingMode.Default)
                            {
                                // PropertyChanged or Default syncs on every keystroke. Any other
                                // trigger, such as LostFocus or Explicit, syncs when focus leaves
                                // the box.
                                if (updateSourceTrigger.UpdateSourceTrigger == UpdateSourceTrigger.PropertyChanged ||
                                    updateSourceTrigger.UpdateSourceTrigger == UpdateSourceTrigger.Default)
                                {
                                    WeakEventManager<PasswordBox, RoutedEventArgs>
                                        .AddHandler(pwBox, "PasswordChanged", PasswordBox_OnPasswordChanged);
                                }
                                else
                                {
                                    WeakEventManager<PasswordBox, RoutedEventArgs>
                                        .AddHandler(pwBox, "LostFocus", PasswordBox_OnPasswordChanged);
                                }
                            }

                            WeakEventManager<PasswordBox, RoutedEventArgs>
                                .AddHandler(pwBox, "Unloaded", PasswordBox_Unloaded);
                        }

                        // Going back to the sentinel or to UnsetValue detaches the same handlers
                        // that were attached above.
                        if (e.NewValue == DependencyProperty.UnsetValue || e.NewValue == UnsetPassword)
                        {
                            WeakEventManager<PasswordBox, RoutedEventArgs>
                                .RemoveHandler(pwBox, "PasswordChanged", PasswordBox_OnPasswordChanged);
                            WeakEventManager<PasswordBox, RoutedEventArgs>
                                .RemoveHandler(pwBox, "LostFocus", PasswordBox_OnPasswordChanged);
                            WeakEventManager<PasswordBox, RoutedEventArgs>
                                .RemoveHandler(pwBox, "Unloaded", PasswordBox_Unloaded);
                        }

                        string newPassword = StringTools.ToPlainString(e.NewValue as SecureString);
                        // Writing only on a difference avoids raising PasswordChanged for a value
                        // the box already holds.
                        if (pwBox.Password != newPassword)
                        {
                            pwBox.Password = newPassword;
                        }
                    }
                },
                DefaultValue = UnsetPassword ?? (UnsetPassword = new object()),
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            }
            );
    }
}
