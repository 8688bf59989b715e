/*
 * Adds a bindable SecurePassword attached property to PasswordBox, whose own Password cannot be
 * bound. The first binding value hooks box events chosen by the binding's mode and update trigger.
 * Those events copy the typed text into the property as a new SecureString and push it to the
 * source. Values from the source are written back into the box only when the text differs, which
 * stops the two directions from feeding each other. All subscriptions go through WeakEventManager
 * and are removed on Unloaded or when the property is unset.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Net.Tortevik.DorneDex.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Security {
    /// <summary>
    /// Only static members are used; the class serves as the owner of the attached property.
    /// </summary>
    public class PasswordBoxExtensions {
        public static readonly DependencyProperty SecurePasswordProperty =
                DependencyProperty.RegisterAttached("SecurePassword",
                                                    typeof(object),
                                                    typeof(PasswordBoxExtensions),
                                                    new FrameworkPropertyMetadata {
                                                            PropertyChangedCallback
                                                                    = (s,
                                                                    e) => {
                                                                        // Values set on anything other than a PasswordBox
                                                                        // are stored but otherwise ignored.
                                                                        var pb = s as PasswordBox;
                                                                        if (pb != null) {
                                                                            // The old value equals the sentinel only on the
                                                                            // first change after the default. The first change
                                                                            // is expected to come from a binding, whose
                                                                            // ParentBinding decides which events get hooked.
                                                                            if (e.OldValue == UnsetPassword) {
                                                                                var binding
                                                                                        = pb.GetBindingExpression(SecurePasswordProperty)
                                                                                            .ParentBinding;
                                                                                // OneWay and OneTime bindings never write back, so
                                                                                // no input events are hooked for them.
                                                                                if (binding.Mode == BindingMode.TwoWay
                                                                                    || binding.Mode
                                                                                    == BindingMode.Default) {
                                                                                    // PropertyChanged and Default triggers update on
                                                                                    // every keystroke; any other trigger updates when
                                                                                    // the box loses focus.
                                                                                    if (binding
                                                                                            .UpdateSourceTrigger
                                                                                        == UpdateSourceTrigger
                                                                                                .PropertyChanged
                                                                                        || binding
                                                                                               .UpdateSourceTrigger
                                                                                        == UpdateSourceTrigger
                                                                                                .Default) {
                                                                                        WeakEventManager<PasswordBox, RoutedEventArgs>
                                                                                                .AddHandler(pb,
                                                                                                            nameof(pb.PasswordChanged),
                                                                                                            PasswordBox_OnPasswordChanged);
                                                                                    } else {
                                                                                        WeakEventManager<PasswordBox, RoutedEventArgs>
                                                                                                .AddHandler(pb,
                                                                                                            nameof(pb.LostFocus),
                                                                                                            PasswordBox_OnPasswordChanged);
                                                                                    }
                                                                                }

                                                                                WeakEventManager<PasswordBox, RoutedEventArgs>
                                                                                        .AddHandler(pb,
                                                                                                    nameof(pb.Unloaded),
                                                                                                    PasswordBox_Unloaded);
                                                                            }

                                                                            // Setting the property to UnsetValue or back to the
                                                                            // sentinel detaches every handler.
                                                                            if (e.NewValue == DependencyProperty
                                                                                                  .UnsetValue
                                                                                || e.NewValue == UnsetPassword) {
                                                                                WeakEventManager<PasswordBox, RoutedEventArgs>
                                                                                       .RemoveHandler(pb,
                                                                                                      nameof(pb.PasswordChanged),
                                                                                                      PasswordBox_OnPasswordChanged);
                                                                                WeakEventManager<PasswordBox, RoutedEventArgs>
                                                                                       .RemoveHandler(pb,
                                                                                                      nameof(pb.LostFocus),
                                                                                                      PasswordBox_OnPasswordChanged);
                                                                                WeakEventManager<PasswordBox, RoutedEventArgs>
                                                                                       .RemoveHandler(pb,
                                                                                                      nameof(pb.Unloaded),
                                                                                                      PasswordBox_Unloaded);
                                                                            }

                                                                            // A value that is not a SecureString, such as null
                                                                            // or the sentinel, is passed to the box as null.
                                                                            string password
                                                                                    = (e.NewValue as SecureString)
                                                                                    ?.ToPlainString();
                                                                            // The equality check matters because writing
                                                                            // Password raises PasswordChanged again. For
                                                                            // example, echoing back the same text leaves the box
                                                                            // untouched.
                                                                            if (pb.Password != password) {
                                                                                pb.Password = password;
                                                                            }
                                                                        }
                                                                    },
                                                            DefaultValue
                                                                    = UnsetPassword
                                                                    = UnsetPassword ?? new object(),
                                                            BindsTwoWayByDefault = true,
                                                            DefaultUpdateSourceTrigger
                                                                    = UpdateSourceTrigger.PropertyChanged,
                                                    });

        private const string SecurePasswordPropertyName = "SecurePassword";

        /// <summary>
        /// Has no initializer of its own, so the value assigned inside the initializer above is
        /// kept.
        /// </summary>
        private static readonly object UnsetPassword;

        /// <summary>
        /// Compares the box text with the plain text of the current property value, and acts only
        /// on a difference. Setting the property re-enters the change callback, which then finds
        /// equal text and leaves the box as it is. UpdateSource forces the write to the binding
        /// source whatever the binding's update trigger.
        /// </summary>
        private static void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e) {
            var passwordBox = (PasswordBox)sender;
            string oldPassword = passwordBox.Password;
            string password = GetSecurePassword(passwordBox)?.ToPlainString();

            if (oldPassword != password) {
                SetSecurePassword(passwordBox, passwordBox.Password.ToSecureString());
                passwordBox.GetBindingExpression(SecurePasswordProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Removes all three subscriptions when the box leaves the visual tree.
        /// </summary>
        private static void PasswordBox_Unloaded(object sender, RoutedEventArgs e) {
            var pb = sender as PasswordBox;
            if (pb != null) {
                WeakEventManager<PasswordBox, RoutedEventArgs>
                       .RemoveHandler(pb,
                                      nameof(pb.PasswordChanged),
                                      PasswordBox_OnPasswordChanged);
                WeakEventManager<PasswordBox, RoutedEventArgs>
                       .RemoveHandler(pb,
                                      nameof(pb.LostFocus),
                                      PasswordBox_OnPasswordChanged);
                WeakEventManager<PasswordBox, RoutedEventArgs>
                       .RemoveHandler(pb,
                                      nameof(pb.Unloaded),
                                      PasswordBox_Unloaded);
            }
        }

        /// <summary>
        /// Casts the stored value; intended for values that are SecureString or null.
        /// </summary>
        public static SecureString GetSecurePassword(DependencyObject obj)
            => (SecureString)obj.GetValue(SecurePasswordProperty);

        public static void SetSecurePassword(DependencyObject obj, SecureString value)
            => obj.SetValue(SecurePasswordProperty, value);
    }
}
