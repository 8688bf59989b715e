/*
 * Base for connection models whose display Name is derived from other properties.
 * OnPropertyChanged first passes each change to the base class. If the changed property is one
 * that the subclass's EnumeratePropertiesForName yields, it then recomputes Name through GetName.
 * ConnectionEdit holds an attached edit model and notifies only when the reference actually
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using Tortevik.SqlServerMeta;
using PRINORA.Channel.Contract.DataContract.Credentials;


namespace DorneDex.App.Context.Model.Connection
{
    public abstract class AbstractConnectionModel : ConnectionItemModel
    {
        protected AbstractConnectionModel(ServerType serverType) : this(serverType, null, null, 0)
        {
        }

        protected AbstractConnectionModel(ServerType serverType, ConnectionId id, string name, int version) : base(serverType, id, name, version)
        {
        }

        /// <exception cref="System.ArgumentNullException"><paramref name="credentials"/> is <see langword="null"/></exception>
        protected AbstractConnectionModel(ServerType serverType, CredentialsShortInfo credentials) : base(serverType, ConnectionId.Create(credentials.Id), credentials.Name, credentials.Version)
        {
        }

        public ConnectionEditModel ConnectionEdit
        {
            get => _connectionEdit;
            internal set
            {
                // Compared by reference, so assigning the same edit model again raises no
                // notifications.
                if (!ReferenceEquals(_connectionEdit, value))
                {
                    RaisePropertyChanging(nameof(ConnectionEdit));

                    _connectionEdit = value;

                    RaisePropertyChanged(nameof(ConnectionEdit));
                }
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Example: a subclass that yields only ServerName gets its Name reset from GetName
            // after every ServerName change, while changes to any other property leave Name as it
            // is.
            if (EnumeratePropertiesForName().Any(x => x == propertyName))
            {
                Name = GetName();
            }
        }

        protected abstract string GetName();

        protected abstract IEnumerable<string> EnumeratePropertiesForName();

        private ConnectionEditModel _connectionEdit;
    }
}
