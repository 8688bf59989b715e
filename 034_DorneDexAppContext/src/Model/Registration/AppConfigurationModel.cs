/*
 * Screen model for a registered app's configuration: its account, its connection list and a
 * command to unregister it. Account and ConnectionList are created lazily using double-checked
 * locking on SyncRoot, and their setters reject null. ConnectionList keeps a back-reference to
 * this model. The setter detaches the old list by clearing its AppConfiguration and attaches the
 * new list to this model.
 */
using System;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection;


namespace DorneDex.App.Context.Model.Registration
{
    public class AppConfigurationModel : AbstractMainSpace
    {
        public AppConfigurationModel(AppModel app) : base(app)
        {
        }

        public AccountModel Account
        {
            get
            {
                if (_account == null)
                {
                    lock (SyncRoot)
                    {
                        if (_account == null)
                        {
                            _account = new AccountModel();
                        }
                    }
                }

                return _account;
            }
            set
            {
                // A null value throws before the comparison runs, and assigning the same instance
                // again does nothing.
                if (!ReferenceEquals(_account, value ?? throw new ArgumentNullException(nameof(Account))))
                {
                    RaisePropertyChanging(nameof(Account));

                    _account = value;

                    RaisePropertyChanged(nameof(Account));
                }
            }
        }

        public ConnectionListModel ConnectionList
        {
            get
            {
                if (_connectionList == null)
                {
                    lock (SyncRoot)
                    {
                        if (_connectionList == null)
                        {
                            _connectionList = new ConnectionListModel(this);
                        }
                    }
                }

                return _connectionList;
            }
            set
            {
                if (!ReferenceEquals(_connectionList, value ?? throw new ArgumentNullException(nameof(ConnectionList))))
                {
                    RaisePropertyChanging(nameof(ConnectionList));

                    // The old list can be null only if the getter never ran. Once detached, it no
                    // longer points back at this configuration.
                    if (_connectionList != null)
                    {
                        _connectionList.AppConfiguration = null;
                    }

                    _connectionList = value;

                    RaisePropertyChanged(nameof(ConnectionList));

                    // The back-reference is set after RaisePropertyChanged, so change handlers run
                    // while the new list does not yet point at this model.
                    _connectionList.AppConfiguration = this;
                }
            }
        }

        public AsyncRelayCommand UnregisterCommand
        {
            get
            {
                if (_unregisterCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_unregisterCommand == null)
                        {
                            // The command parameter, not this model, selects the app to
                            // unregister. A parameter that is not an AppModel reaches the
                            // controller as null.
                            _unregisterCommand = new AsyncRelayCommand((x, ct) => AppRegistrationController.UnregisterAppAsync(x as AppModel, ct),
                                x => AppRegistrationController.CanUnregisterApp(x as AppModel));
                        }
                    }
                }

                return _unregisterCommand;
            }
        }

        /// <summary>
        /// The lazily created fields are volatile, so the unlocked first null check in each getter
        /// reads the latest reference written under the lock.
        /// </summary>
        private volatile AccountModel _account;

        private volatile ConnectionListModel _connectionList;

        private volatile AsyncRelayCommand _unregisterCommand;
    }
}
