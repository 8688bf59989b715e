/*
 * Registration screen that shows an error text for an app.
 */
using DorneDex.App.Context.Model.App;


namespace DorneDex.App.Context.Model.Registration
{
    public class AppErrorModel : AbstractMainSpace
    {
        public AppErrorModel(AppModel app) : base(app)
        {
        }

        #region properties

        public string ErrorText
        {
            get => _errorText;
            set
            {
                // Strings are compared by ordinal value, so setting the same text again raises no
                // notifications.
                if (_errorText != value)
                {
                    RaisePropertyChanging(nameof(ErrorText));

                    _errorText = value;

                    RaisePropertyChanged(nameof(ErrorText));
                }
            }
        }

        #endregion properties

        #region data

        private string _errorText;

        #endregion data
    }
}
