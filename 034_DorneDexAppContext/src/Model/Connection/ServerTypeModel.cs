/*
 * Describes one entry in a list of server types: which type it is, its fixed position and a weight
 * category, with change notification on the type and the weight. GetServerTypes yields the fixed
 * list of supported types, optionally preceded by an Undefined placeholder that IsVisible reports
 * as hidden. Changing ServerType also notifies IsVisible, because that property is derived from
 * it.
 */
using System.Collections.Generic;
using Tortevik.SqlServerMeta;
using DorneDex.App.Context.Model.Common;

namespace DorneDex.App.Context.Model.Connection
{
    public class ServerTypeModel : DataModel
    {
        private volatile EnumModel<ServerType> _serverType;
        private volatile EnumModel<ServerTypeWeight> _serverTypeWeight;

        public ServerTypeModel()
        {
            // Index 0 is the same position the Undefined placeholder takes in GetServerTypes.
            Index = 0;
            _serverType = new EnumModel<ServerType>();
            _serverTypeWeight = new EnumModel<ServerTypeWeight>();
        }
        public ServerTypeModel(ServerType serverType, ushort index, ServerTypeWeight serverTypeWeight)
        {
            // The enum arguments are converted into EnumModel wrappers on assignment.
            _serverType = serverType;
            Index = index;
            _serverTypeWeight = serverTypeWeight;
        }
        public EnumModel<ServerType> ServerType
        {
            get
            {
                // Falls back to Undefined, which IsVisible then reports as hidden.
                if(_serverType is null)
                {
                    lock (SyncRoot)
                    {
                        if(_serverType is null)
                        {
                            _serverType = Tortevik.SqlServerMeta.ServerType.Undefined;
                        }
                    }
                }
                return _serverType;
            }
            set
            {
                if(_serverType != (value ?? throw new System.ArgumentNullException(nameof(ServerType))))
                {
                    RaisePropertyChanging(nameof(ServerType));
                    // IsVisible is computed from ServerType, so its events are raised around the
                    // same change to keep bound views in step.
                    RaisePropertyChanging("IsVisible");
                    _serverType = value;
                    RaisePropertyChanged(nameof(ServerType));
                    RaisePropertyChanged("IsVisible");
                }
            }
        }
        
        /// <summary>
        /// Read-only after construction; GetServerTypes assigns 0 to 7 in list order.
        /// </summary>
        public ushort Index { get; }

        /// <summary>
        /// The Undefined entry is not offered in the list of server types.
        /// </summary>
        public bool IsVisible => ServerType.Value != Tortevik.SqlServerMeta.ServerType.Undefined;
        public EnumModel<ServerTypeWeight> ServerTypeWeight
        {
            get
            {
                if (_serverTypeWeight is null)
                {
                    lock (SyncRoot)
                    {
                        if (_serverTypeWeight is null)
                        {
                            _serverTypeWeight = new EnumModel<DorneDex.App.Context.Model.Connection.ServerTypeWeight>();
                        }
                    }
                }
                return _serverTypeWeight;
            }
            set
            {
                // Null is rejected; the lazy default in the getter only covers the never-set case.
                if (_serverTypeWeight != (value ?? throw new System.ArgumentNullException(nameof(ServerTypeWeight))))
                {
                    RaisePropertyChanging(nameof(ServerTypeWeight));
                    _serverTypeWeight = value;
                    RaisePropertyChanged(nameof(ServerTypeWeight));
                }
            }
        }
        /// <summary>
        /// Each enumeration creates new instances, so two calls return distinct objects. With
        /// withDefault false there are seven entries indexed 1 to 7; with true, an Undefined entry
        /// at index 0 comes first. LocalSqlServer, MySqlServer and PostgreSql are marked
        /// WeightfulRecommended, and the rest are Weightless.
        /// </summary>
        public static IEnumerable<ServerTypeModel> GetServerTypes(bool withDefault)
        {
            if (withDefault)
            {
                yield return new ServerTypeModel(Tortevik.SqlServerMeta.ServerType.Undefined, 0, DorneDex.App.Context.Model.Connection.ServerTypeWeight.Weightless);
            }
            yield return new ServerTypeModel(Tortevik.SqlServerMeta.ServerType.LocalSqlServer, 1, DorneDex.App.Context.Model.Connection.ServerTypeWeight.WeightfulRecommended);
            yield return new ServerTypeModel(Tortevik.SqlServerMeta.ServerType.MySqlServer, 2, DorneDex.App.Context.Model.Connection.ServerTypeWeight.WeightfulRecommended);
            yield return new ServerTypeModel(Tortevik.SqlServerMeta.ServerType.PostgreSql, 3, DorneDex.App.Context.Model.Connection.ServerTypeWeight.WeightfulRecommended);
            yield return new ServerTypeModel(Tortevik.SqlServerMeta.ServerType.RemoteSqlServer, 4, DorneDex.App.Context.Model.Connection.ServerTypeWeight.Weightless);
            yield return new ServerTypeModel(Tortevik.SqlServerMeta.ServerType.AzureSqlServer, 5, DorneDex.App.Context.Model.Connection.ServerTypeWeight.Weightless);
            yield return new ServerTypeModel(Tortevik.SqlServerMeta.ServerType.AmazonRdsSqlServer, 6, DorneDex.App.Context.Model.Connection.ServerTypeWeight.Weightless);
            yield return new ServerTypeModel(Tortevik.SqlServerMeta.ServerType.PhpMyAdminServer, 7, DorneDex.App.Context.Model.Connection.ServerTypeWeight.Weightless);
        }
    }
}
