using System.Windows;
using System.Windows.Input;
using NLog;

using DorneDex.App.Context.Model.Security;
using Net.Tortevik.DorneDex.Tools;
using System.Security;


namespace DorneDex.App.Config.Forms.Security
{
	/// <summary>
	/// The setup password window.
	/// </summary>
	public partial class SetupPasswordWindow
	{
		/// <summary>
		/// Initializes a new instances of the <see cref="SetupPasswordWindow"/> class.
		/// </summary>
		public SetupPasswordWindow()
		{
			InitializeComponent();
		}

		
		/// <summary>
		/// The ok command can execute event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void OkCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// OK is enabled only when the command parameter is a setup model whose confirmation
			// matches; a missing or different parameter disables it.
			e.CanExecute = (e.Parameter as SetupPasswordModel)?.IsConfirmPasswordMatching ?? false;
		}

		/// <summary>
		/// The ok command executed event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void OkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Closing with true leaves the entered password in the bound model for the caller to
			// read.
			DialogResult = true;
		}

		/// <summary>
		/// The cancel command can execute event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void CancelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// The cancel command executed event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void CancelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// False tells the caller the new password was not accepted.
			DialogResult = false;
		}

		/// <summary>
		/// Password got the focus event handler.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
		{
			(sender as System.Windows.Controls.PasswordBox).SelectAll();
		}
	}
}
