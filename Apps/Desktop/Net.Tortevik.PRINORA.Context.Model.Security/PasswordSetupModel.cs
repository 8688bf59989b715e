using System.ComponentModel;
using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.Security
{
	/// <summary>
	/// A password the user sets (the app's password, a backup's encryption password): typed twice;
	/// it may be used once it is not empty and both entries are the same.
	/// </summary>
	public class PasswordSetupModel : ModelBase, IDataErrorInfo
	{
		private string _password = string.Empty;
		private string _confirmPassword = string.Empty;

		public string Password
		{
			get { return _password; }
			set
			{
				if (SetField(ref _password, value ?? string.Empty))
				{
					OnPropertyChanged(nameof(IsConfirmPasswordMatching));
				}
			}
		}

		public string ConfirmPassword
		{
			get { return _confirmPassword; }
			set
			{
				if (SetField(ref _confirmPassword, value ?? string.Empty))
				{
					OnPropertyChanged(nameof(IsConfirmPasswordMatching));
				}
			}
		}

		public bool IsConfirmPasswordMatching => Password.Length > 0 && Password == ConfirmPassword;

		public string Error => this[nameof(Password)] ?? this[nameof(ConfirmPassword)];

		public string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case nameof(Password):
						return Password.Length == 0 ? "Enter a password." : null;
					case nameof(ConfirmPassword):
						return Password != ConfirmPassword ? "The passwords do not match." : null;
					default:
						return null;
				}
			}
		}
	}
}
