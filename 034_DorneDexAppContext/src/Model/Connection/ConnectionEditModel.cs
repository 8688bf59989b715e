/*
 * Drives the editing of one connection model: choosing a server type, and the asynchronous load,
 * test and save commands, which all hand the work to ConnectionController. Picking a different
 * server type, outside design mode and while no load is running, runs LoadCommand with that type's
 * enum value; LoadAsync receives this edit model so it can replace the edited value. When the
 * edited value is swapped, the old model's ConnectionEdit link is cleared, the new model is linked
 * back to this editor, and the server type selection follows it. Lazily built members use
 * double-checked locking on SyncRoot over volatile fields, so concurrent first reads create one
 * instance.
 */
using System;
using System.Linq;

using Tortevik.SqlServerMeta;

namespace DorneDex.App.Context.Model.Connection
{
    using Common;

    using Controller;

    public class ConnectionEditModel : EditModel<AbstractConnectionModel>
    {
        #region Private Fields

        private volatile ServerTypeModel _serverType;

        private volatile ServerTypeModel[] _serverTypes;

        private volatile AsyncRelayCommand _loadCommand;

        private volatile AsyncRelayCommand _testCommand;

        private volatile AsyncRelayCommand _saveCommand;

        #endregion

        #region Public Constructors

        public ConnectionEditModel(ConnectionListModel connectionList)
        {
            // The list may be null only in design mode; at runtime it is needed because
            // SaveCommand saves into it.
            if (!DataModel.IsDesignMode && connectionList == null)
            {
                throw new ArgumentNullException(nameof(connectionList));
            }

            this.ConnectionList = connectionList;
        }

        public ConnectionEditModel(ConnectionListModel connectionList, AbstractConnectionModel abstractConnection) : base(abstractConnection)
        {
            if (!DataModel.IsDesignMode && connectionList == null)
            {
                throw new ArgumentNullException(nameof(connectionList));
            }

            this.ConnectionList = connectionList;
            // The field is set directly rather than through the property, so building the editor
            // does not start a load; First throws if no visible server type matches the
            // connection's type.
            _serverType = ServerTypes.First(x => x.ServerType == abstractConnection.ServerType);

            abstractConnection.ConnectionEdit = this;
        }

        #endregion

        #region Public Properties

        public ServerTypeModel ServerType
        {
            get
            {
                if (_serverType == null)
                {
                    lock (SyncRoot)
                    {
                        if (_serverType == null)
                        {
                            // With nothing selected, an empty ServerTypeModel stands in, so the
                            // getter never returns null.
                            _serverType = new ServerTypeModel();
                        }
                    }
                }

                return _serverType;
            }
            set
            {
                // Null is rejected with ArgumentNullException; re-assigning the same instance does
                // nothing, including not reloading.
                if (!ReferenceEquals(_serverType, value ?? throw new ArgumentNullException(nameof(ServerType))))
                {
                    RaisePropertyChanging(nameof(ServerType));
                    _serverType = value;
                    RaisePropertyChanged(nameof(ServerType));

                    // While a load is running, a new selection is stored but no second load is
                    // started for it.
                    if (!DataModel.IsDesignMode && !LoadCommand.IsRunning)
                    {
                        ServerType serverType = _serverType.ServerType.Value;

                        LoadCommand.Execute(serverType);
                    }
                }
            }
        }

        public ServerTypeModel[] ServerTypes
        {
            get
            {
                if (_serverTypes == null)
                {
                    lock (SyncRoot)
                    {
                        if (_serverTypes == null)
                        {
                            // Built once and cached: only visible types, sorted by Index; later
                            // changes to visibility are not picked up.
                            _serverTypes = ServerTypeModel.GetServerTypes(false)
                                .Where(x => x.IsVisible)
                                .OrderBy(x => x.Index)
                                .ToArray();
                        }
                    }
                }

                return _serverTypes;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Unlinks the outgoing model before the value changes, so it no longer points back at this
        /// editor.
        /// </summary>
        protected override void OnValueChanging(AbstractConnectionModel oldValue)
        {
            base.OnValueChanging(oldValue);

            if (oldValue != null)
            {
                oldValue.ConnectionEdit = null;
            }
        }
        protected override void OnValueChanged(AbstractConnectionModel newValue)
        {
            base.OnValueChanged(newValue);

            if (newValue == null)
            {
                this.ServerType = new ServerTypeModel();
            }
            else
            {
                // If no visible type matches, FirstOrDefault yields null and the ServerType setter
                // throws ArgumentNullException; a matching type that differs from the current
                // selection also starts a load through the setter.
                this.ServerType = this.ServerTypes.FirstOrDefault(x => x.ServerType.Value == newValue.ServerType.Value);

                newValue.ConnectionEdit = this;
            }
        }

        #endregion

        #region Commands

        public ConnectionListModel ConnectionList
        {
            get;
        }

        public AsyncRelayCommand LoadCommand
        {
            get
            {
                if (_loadCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_loadCommand == null)
                        {
                            // The command parameter is passed to LoadAsync as it is; the
                            // ServerType setter passes the ServerType enum value.
                            _loadCommand = new AsyncRelayCommand(async (p, ct) =>
                            {
                                await ConnectionController.LoadAsync(this, p, ct);
                            });
                        }
                    }
                }

                return _loadCommand;
            }
        }

        public AsyncRelayCommand TestCommand
        {
            get
            {
                if (_testCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_testCommand == null)
                        {
                            // Can run only when the parameter is a connection model, so the cast
                            // to AbstractConnectionModel below never yields null once execution is
                            // allowed.
                            _testCommand = new AsyncRelayCommand(async (p, ct) =>
                            {
                                await ConnectionController.TestConnectionAsync(p as AbstractConnectionModel, ct);
                            },
                            p => p is AbstractConnectionModel, "TestConnection");
                        }
                    }
                }

                return _testCommand;
            }
        }

        public AsyncRelayCommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_saveCommand == null)
                        {
                            // Saving is allowed only for a connection model whose IsValid is true;
                            // a null or other parameter counts as false.
                            _saveCommand = new AsyncRelayCommand(async (p, ct) =>
                            {
                                await ConnectionController.SaveConnectionAsync(this.ConnectionList, p as AbstractConnectionModel, ct);
                            },
                            p => (p as AbstractConnectionModel)?.IsValid ?? false);
                        }
                    }
                }

                return _saveCommand;
            }
        }

        #endregion
    }
}
