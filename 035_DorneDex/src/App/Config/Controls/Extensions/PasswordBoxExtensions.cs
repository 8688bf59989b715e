/*
 * Makes a PasswordBox's text bindable as a SecureString through an attached property whose default
 * is a private sentinel object. The first change away from the sentinel, normally when a binding
 * delivers its value, hooks PasswordChanged or LostFocus according to the binding's mode and
 * trigger, plus Unloaded. Incoming values are written to Password as plain text, and edits become
 * a new SecureString pushed to the binding source. Unloading, clearing or resetting to the
 * sentinel unhooks every handler.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Net.Tortevik.DorneDex.Tools;

namespace DorneDex.App.Config.Controls.Extensions {
	public static class PasswordBoxExtensions {
		const string SecurePasswordPropertyName = "SecurePassword";

		public static readonly DependencyProperty SecurePasswordProperty =
			DependencyProperty.RegisterAttached(
				SecurePasswordPropertyName,
				typeof(object),
				typeof(PasswordBoxExtensions),
				new FrameworkPropertyMetadata {
					DefaultValue = UnsetPassword ?? (UnsetPassword = new object()),
					BindsTwoWayByDefault = true,
					DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
					PropertyChangedCallback = new PropertyChangedCallback((s, e) => {
						var passwordBox = s as PasswordBox;
						if(passwordBox == null) return;
						if(e.OldValue == UnsetPassword) {
							var expression = passwordBox.GetBindingExpression(SecurePasswordProperty);
							var binding = expression.ParentBinding;
							// Default mode counts as two-way because the metadata sets
							// BindsTwoWayByDefault; a OneWay or OneTime binding gets no edit
							// handler.
							if(binding.Mode == BindingMode.TwoWay || binding.Mode == BindingMode.Default) {
								// Default trigger counts as PropertyChanged, matching
								// DefaultUpdateSourceTrigger; any other trigger sends edits only
								// when the box loses focus.
								if(binding.UpdateSourceTrigger == UpdateSourceTrigger.PropertyChanged || binding.UpdateSourceTrigger == UpdateSourceTrigger.Default) {
									WeakEventManager<PasswordBox, RoutedEventArgs>.AddHandler(
										passwordBox, nameof(PasswordBox.PasswordChanged), PasswordBox_OnPasswordChanged);
								}
								else {
									WeakEventManager<PasswordBox, RoutedEventArgs>.AddHandler(
										passwordBox, nameof(PasswordBox.LostFocus), PasswordBox_OnPasswordChanged);
								}
							}
							WeakEventManager<PasswordBox, RoutedEventArgs>.AddHandler(
								passwordBox,
								nameof(PasswordBox.Unloaded),
								PasswordBox_Unloaded);
						}
						if(e.NewValue == DependencyProperty.UnsetValue || e.NewValue == UnsetPassword) {
							WeakEventManager<PasswordBox, RoutedEventArgs>.RemoveHandler(
								passwordBox, nameof(PasswordBox.PasswordChanged), PasswordBox_OnPasswordChanged);
							WeakEventManager<PasswordBox, RoutedEventArgs>.RemoveHandler(
								passwordBox, nameof(PasswordBox.LostFocus), PasswordBox_OnPasswordChanged);
							WeakEventManager<PasswordBox, RoutedEventArgs>.RemoveHandler(
								passwordBox, nameof(PasswordBox.Unloaded), PasswordBox_Unloaded);
						}
						var securePassword = e.NewValue as SecureString;
						var newPass = securePassword?.ToPlainString();
						// Skipping an equal value avoids raising PasswordChanged for text the box
						// already holds; a value that is not a SecureString yields null here.
						if(passwordBox.Password != newPass) passwordBox.Password = newPass;
					})
				}
			);

		static readonly object UnsetPassword;

		static void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e) {
			var passwordBox = sender as PasswordBox;
			var accusedValue = passwordBox.Password;
			var actualValue = GetSecurePassword(passwordBox)?.ToPlainString();
			// Typing "b" after "a" gives "ab" against a stored "a", so a new SecureString is
			// stored and its change callback finds Password already "ab" and leaves it alone. When
			// the callback itself wrote Password, the values match and this returns, ending the
			// loop.
			if(accusedValue == actualValue) return;
			SetSecurePassword(passwordBox, accusedValue.ToSecureString());
			var binding = passwordBox.GetBindingExpression(SecurePasswordProperty);
			binding.UpdateSource();
		}

		static void PasswordBox_Unloaded(object sender, RoutedEventArgs e) {
			var passwordBox = sender as PasswordBox;
			if(passwordBox == null) return;
			WeakEventManager<PasswordBox, RoutedEventArgs>.RemoveHandler(passwordBox, nameof(PasswordBox.PasswordChanged), PasswordBox_OnPasswordChanged);
			WeakEventManager<PasswordBox, RoutedEventArgs>.RemoveHandler(passwordBox, nameof(PasswordBox.LostFocus), PasswordBox_OnPasswordChanged);
			WeakEventManager<PasswordBox, RoutedEventArgs>.RemoveHandler(passwordBox, nameof(PasswordBox.Unloaded), PasswordBox_Unloaded);
		}

		public static SecureString GetSecurePassword(DependencyObject obj) => (SecureString)obj.GetValue(SecurePasswordProperty);
		public static void SetSecurePassword(DependencyObject obj, SecureString value) => obj.SetValue(SecurePasswordProperty, value);
	}
}
