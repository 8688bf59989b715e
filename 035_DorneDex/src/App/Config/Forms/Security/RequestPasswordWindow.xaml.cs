using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

using DorneDex.App.Config.Resources;
using DorneDex.App.Context.Model.Security;
using Net.Tortevik.DorneDex.Tools;


namespace DorneDex.App.Config.Forms.Security
{
	/// <summary>
	/// The request password window.
	/// </summary>
	public partial class RequestPasswordWindow
	{

		/// <summary>
		/// Initializes a new instances of the <see cref="RequestPasswordWindow"/> class.
		/// </summary>
		public RequestPasswordWindow()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Gets or sets the description text.
		/// </summary>
		/// <value>
		/// The description text.
		/// </value>
		public string DescriptionText
		{
			get
			{
				return (DescriptionTextBlock.Text);
			}
			set
			{
				DescriptionTextBlock.Text = value;
			}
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
			var model = e.Parameter as RequestPasswordModel;
			// OK stays disabled until the command parameter is a valid password model; any other
			// parameter disables it.
			e.CanExecute = model != null && model.IsValid;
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
			DialogResult = false;
		}

		/// <summary>
		/// Gets the SSH key password.
		/// </summary>
		/// <param name="ownerWindow">
		/// The owner window.
		/// </param>
		/// <param name="file">
		/// The key file.
		/// </param>
		/// <param name="password">
		/// The password.
		/// </param>
		/// <returns>
		/// <see langword="true"/>, if got value and <paramref name="password"/> is valid;
		/// <see langword="false"/>, otherwise.
		/// </returns>
		internal static bool GeSSHKeyPassword(
			Window ownerWindow,
			FileInfo file,
			out string password)
		{
			bool okay;

			// Files over 5 KB (5120 bytes) are rejected before reading.
			if (file.Length > (5 * 1024))
			{
				throw new InvalidOperationException(
					string.Format(Resource.Er_FileIsTooLargeText1, file.FullName));
			}

			var content = File.ReadAllText(file.FullName);
			bool isETM;

			// The key counts as encrypted unless it says "Encryption: none", or whenever it
			// contains "ENCRYPTED"; both matches ignore case.
			isETM = !Regex.IsMatch(content, @"Encryption\: none", RegexOptions.IgnoreCase) ||
				Regex.IsMatch(content, @"ENCRYPTED", RegexOptions.IgnoreCase);
			if (isETM)
			{
				var model = new RequestPasswordModel(null, false);
				var owner = ownerWindow;

				var form = new RequestPasswordWindow()
				{
					Owner = owner,
					Title = owner?.Title,
					DescriptionText = Resource.Ui_PrivateKeyPasswordEnterDescription,
					DataContext = model
				};

				// A closed dialog with no result counts as cancel.
				if (form.ShowDialog().GetValueOrDefault())
				{
					okay = true;
					// The password may be null if the model holds none.
					password = model.Password?.ToPlainString();
				}
				else
				{
					okay = false;
					password = null;
				}
			}
			else
			{
				// An unencrypted key needs no password and still counts as success.
				password = null;
				okay = true;
			}
			return (okay);
		}
	}
}
