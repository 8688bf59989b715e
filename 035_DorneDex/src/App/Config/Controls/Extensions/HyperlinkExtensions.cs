/*
 * Lets a Hyperlink open its target outside the app. Setting the attached flag to true subscribes a
 * shared handler to RequestNavigate through a weak event manager, and false removes it. The
 * handler starts a process for the link's absolute URI and marks the navigation handled.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace DorneDex.App.Config.Controls.Extensions {
	public class HyperlinkExtensions {
		public const string IsExternalPropertyName = "IsExternal";

		public static readonly DependencyProperty IsExternalProperty =
			DependencyProperty.RegisterAttached(IsExternalPropertyName, typeof(bool), typeof(HyperlinkExtensions), new UIPropertyMetadata {
				PropertyChangedCallback = new PropertyChangedCallback((o, args) => {
					// Setting the flag on anything other than a Hyperlink throws instead of being
					// ignored.
					if(!(o is Hyperlink link)) throw new InvalidOperationException("Can only use HyperlinkExtensions.IsExternal on a Hyperlink control.");
					if(args.NewValue != null && (bool)args.NewValue)
						WeakEventManager<Hyperlink, RequestNavigateEventArgs>.AddHandler(link, nameof(Hyperlink.RequestNavigate), HyperlinkRequestNavigate);
					else
						WeakEventManager<Hyperlink, RequestNavigateEventArgs>.RemoveHandler(link, nameof(Hyperlink.RequestNavigate), HyperlinkRequestNavigate);
				})
			});

		public static bool GetIsExternal(DependencyObject obj) => (bool)obj.GetValue(IsExternalProperty);
		public static void SetIsExternal(DependencyObject obj, bool value) => obj.SetValue(IsExternalProperty, value);

		static void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e) {
			// If starting the process throws, the exception is discarded and Handled stays false,
			// so the navigation request is left unhandled.
			try {
				using(Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri))) {
				}
				e.Handled = true;
			}
			catch(Exception) {
			}
		}
	}
}
