/*
 * Moves keyboard focus to a chosen control after a button is clicked or a text box loses focus.
 * Setting the attached property on a ButtonBase or TextBoxBase hooks that element's Click or
 * LostFocus event. The shared handler reads the target back from the same element, focuses it on a
 * later dispatcher pass, and puts the caret at the end when the target is a TextBox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using TextBox = System.Windows.Controls.TextBox;

namespace DorneDex.App.Config.Controls.Extensions {
	public static class FocusExtensions {
		public static readonly DependencyProperty ElementToFocusProperty =
			DependencyProperty.RegisterAttached(
				"ElementToFocus", typeof(Control), typeof(FocusExtensions),
				new UIPropertyMetadata(null, ElementToFocusPropertyChanged)
			);

		/// <summary>
		/// Elements that are neither ButtonBase nor TextBoxBase get no handler, so the property has
		/// no effect on them.
		/// </summary>
		public static void ElementToFocusPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			// The handler is attached to the element carrying the property, not to the assigned
			// value. Unhooking first keeps a reassignment from firing twice.
			if(sender is ButtonBase oldButtonBase) oldButtonBase.Click -= OnSetAttachedElementFocus;
			else if(sender is TextBoxBase oldTextBoxBase) oldTextBoxBase.LostFocus -= OnSetAttachedElementFocus;
			if(sender is ButtonBase buttonBase) buttonBase.Click += OnSetAttachedElementFocus;
			else if(sender is TextBoxBase textBoxBase) textBoxBase.LostFocus += OnSetAttachedElementFocus;
		}

		static void OnSetAttachedElementFocus(object sender, RoutedEventArgs e) => SetAttachedElementFocus(sender as Control);

		static void SetAttachedElementFocus(DependencyObject element) {
			var control = GetElementToFocus(element);
			if(control == null) return;
			// ApplicationIdle queues the focus change behind pending higher-priority work,
			// including the rest of the click or lost-focus handling that triggered it.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => {
				control.Focus();
				if(control is TextBox textBox) {
					// A zero-length selection at Text.Length puts the caret after the last
					// character; for "hello" that is after the fifth.
					textBox.Select(textBox.Text.Length, 0);
				}
			}));
		}

		public static Control GetElementToFocus(DependencyObject element) => (Control)element.GetValue(ElementToFocusProperty);

		public static void SetElementToFocus(Control sender, Control value) {
			sender.SetValue(ElementToFocusProperty, value);
		}
	}
}
