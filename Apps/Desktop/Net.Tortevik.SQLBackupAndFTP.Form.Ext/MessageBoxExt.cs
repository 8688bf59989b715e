using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form.Ext
{
	public static class MessageBoxExt
	{
		/// <summary>A message box owned by the window that holds the element (unowned when it has none).</summary>
		public static MessageBoxResult ShowMessageBox(this DependencyObject element, string message, string title, MessageBoxButton buttons, MessageBoxImage image)
		{
			var owner = element == null ? null : Window.GetWindow(element);
			return owner == null
				? MessageBox.Show(message, title ?? string.Empty, buttons, image)
				: MessageBox.Show(owner, message, title ?? owner.Title, buttons, image);
		}
	}
}
