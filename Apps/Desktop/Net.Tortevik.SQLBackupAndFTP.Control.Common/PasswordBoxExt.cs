using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Common
{
	public static class PasswordBoxExt
	{
		/// <summary>
		/// Shows on the box the error its data context (an IDataErrorInfo) gives for the property:
		/// a PasswordBox's text can't be bound, so a one-way binding of the property to the box's
		/// Tag carries the validation instead, and keeps it up to date.
		/// </summary>
		public static void ValidatePasswordBox(this PasswordBox passwordBox, string propertyName)
		{
			if (passwordBox?.DataContext == null)
			{
				return;
			}
			var binding = new Binding(propertyName)
			{
				Source = passwordBox.DataContext,
				Mode = BindingMode.OneWay,
				ValidatesOnDataErrors = true
			};
			BindingOperations.SetBinding(passwordBox, FrameworkElement.TagProperty, binding);
			BindingOperations.GetBindingExpression(passwordBox, FrameworkElement.TagProperty)?.UpdateTarget();
		}
	}
}
