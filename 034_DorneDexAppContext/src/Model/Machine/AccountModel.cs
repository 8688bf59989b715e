/*
 * Holds an account name for display and raises PropertyChanging and PropertyChanged only on a real
 * change. It can be built empty or from an AgentInfo.
 */
using Net.Tortevik.DorneDex.Defs.AccountContent;
using DorneDex.App.Context.Model.Common;

namespace DorneDex.App.Context.Model.Machine
{
    public class AccountModel: DataModel
    {
        #region Properties

        #region AccountName

        private string _accountName;

        public string AccountName
        {
            get => _accountName;
            set
            {
                if (_accountName != value)
                {
                    RaisePropertyChanging(nameof(AccountName));
                    _accountName = value;
                    RaisePropertyChanged(nameof(AccountName));
                }
            }
        }

        #endregion

        #endregion

        #region Initialization

        public AccountModel()
        {
        }

        /// <summary>
        /// A null agent leaves AccountName null; the field is set directly, so no events are
        /// raised.
        /// </summary>
        public AccountModel(AgentInfo agent): this()
        {
            _accountName = agent?.AccountName;
        }

        #endregion
    }
}
