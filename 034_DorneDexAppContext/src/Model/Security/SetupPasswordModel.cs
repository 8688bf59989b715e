/*
 * Holds a new password and its confirmation and reports when they differ. Each setter compares
 * contents and, on a real change, notifies both password properties and IsConfirmPasswordMatching.
 * That way bound views re-query the shared mismatch error for both fields at once.
 */
using System;
using System.Security;
using Net.Tortevik.DorneDex.Tools;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Resources;


namespace DorneDex.App.Context.Model.Security
{
    public class SetupPasswordModel : DataModel
    {
        public SetupPasswordModel()
        {
        }

        /// <summary>
        /// Seeds both fields with the same instance, so a model built this way starts out matching.
        /// </summary>
        public SetupPasswordModel(SecureString password)
        {
            _password = password;
            _confirmPassword = password;
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                if (!SecureStringTools.Equals(_password, value, StringComparison.CurrentCulture))
                {
                    RaisePropertyChanging(nameof(Password));

                    _password = value;

                    RaisePropertyChanged(nameof(Password));
                    // Re-raising ConfirmPassword makes its mismatch error be evaluated again,
                    // since that error depends on both fields.
                    RaisePropertyChanged(nameof(ConfirmPassword));
                    RaisePropertyChanged(nameof(IsConfirmPasswordMatching));
                }
            }
        }

        public SecureString ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                if (!SecureStringTools.Equals(_confirmPassword, value, StringComparison.CurrentCulture))
                {
                    RaisePropertyChanging(nameof(ConfirmPassword));

                    _confirmPassword = value;

                    RaisePropertyChanged(nameof(ConfirmPassword));
                    // Mirrors the Password setter, so the error on the Password field refreshes
                    // when only the confirmation changes.
                    RaisePropertyChanged(nameof(Password));
                    RaisePropertyChanged(nameof(IsConfirmPasswordMatching));
                }
            }
        }

        /// <summary>
        /// Compares contents, so two separate SecureString instances that both hold the same
        /// characters count as matching.
        /// </summary>
        public bool IsConfirmPasswordMatching => SecureStringTools.Equals(_password, _confirmPassword, StringComparison.CurrentCulture);

        protected override string DoGetError(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Password):
                case nameof(ConfirmPassword):
                {
                    // The same mismatch error is reported on both fields and clears from both once
                    // the contents are equal.
                    return IsConfirmPasswordMatching ? null : Resource.PasswordsNotEqual_Error;
                }

                default: return base.DoGetError(propertyName);
            }
        }

        private SecureString _password;

        private SecureString _confirmPassword;
    }
}
