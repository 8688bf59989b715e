using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using Tortevik.SqlServerMeta;
using Tortevik.SqlServerMeta.ServerFeature;

namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials
{
	/// <summary>
	/// One saved connection to a database server as the connection window edits it: its server,
	/// user and password on the service's credentials of its kind (the other settings of the
	/// kind travel unchanged). Checked by <see cref="IsModelValid"/>: a server, and a user unless
	/// the Windows account logs on; a scheduled job needs a user and a password.
	/// </summary>
	public class CredentialsItemModel : ModelBase, IDataErrorInfo, IIntegratedSecurityCredentials, ICloneable
	{
		private readonly CredentialsShortInfo _info;
		private bool _demandingIntegratedSecurity;

		public CredentialsItemModel(CredentialsShortInfo info)
		{
			// The model edits a deep copy, so nothing reaches the caller's info until ToContract
			// hands out another copy. A null info throws.
			_info = Copy(info ?? throw new ArgumentNullException(nameof(info)));
		}

		public long? Id
		{
			get { return _info.Id?.LocalId; }
			set
			{
				if (Id != value)
				{
					// Only the local part is edited, and the GlobalId already held is kept.
					// Setting null drops both parts.
					_info.Id = value == null ? null : new CredentialsId { LocalId = value, GlobalId = _info.Id?.GlobalId };
					OnPropertyChanged();
				}
			}
		}

		public string Name
		{
			get { return _info.Name; }
			set { _info.Name = value; OnPropertyChanged(); }
		}

		public EnumModel<ServerType> ServerType => EnumModel<ServerType>.GetInstanse(_info.ServerType);

		/// <summary>What the server's kind can do (its backup types, the values a script is told...).</summary>
		public ISqlServerFeatures Features => ServerFeaturesFactory.GetServerFeatures(_info.ServerType);

		public string ServerName
		{
			get
			{
				// A local SQL Server always reads "."; the setter leaves it out, so writes to it
				// are ignored.
				switch (_info)
				{
					case LocalSqlCredentialsInfo _: return ".";
					case RemoteSqlCredentialsInfo remote: return remote.ServerName;
					case AzureSqlCredentialsInfo azure: return azure.ServerName;
					case PostgreSqlCredentialsInfo postgre: return postgre.ServerName;
					case LocalPostgreSqlCredentialsInfo localPostgre: return localPostgre.ServerName;
					case LocalMySqlCredentialsInfo mySql: return mySql.HostName;
					case PhpMyAdminCredentialsInfo php: return php.HostName;
					default: return null;
				}
			}
			set
			{
				switch (_info)
				{
					case RemoteSqlCredentialsInfo remote: remote.ServerName = value; break;
					case AzureSqlCredentialsInfo azure: azure.ServerName = value; break;
					case PostgreSqlCredentialsInfo postgre: postgre.ServerName = value; break;
					case LocalPostgreSqlCredentialsInfo localPostgre: localPostgre.ServerName = value; break;
					case LocalMySqlCredentialsInfo mySql: mySql.HostName = value; break;
					case PhpMyAdminCredentialsInfo php: php.HostName = value; break;
					// A kind without a server name drops the value and raises no change.
					default: return;
				}
				OnPropertyChanged();
			}
		}

		/// <summary>The server's port, for a MySQL or a PostgreSQL server (null: the kind has none here).</summary>
		public uint? Port
		{
			// The MySQL port is tried first, then the local PostgreSQL one. Every other kind reads
			// null.
			get { return (_info as LocalMySqlCredentialsInfo)?.MySqlPort ?? (_info as LocalPostgreSqlCredentialsInfo)?.Port; }
			set
			{
				// A null port is ignored rather than clearing the value. PostgreSQL's port is
				// stored as a ushort.
				if (_info is LocalMySqlCredentialsInfo mySql && value != null)
				{
					mySql.MySqlPort = value.Value;
					OnPropertyChanged();
				}
				else if (_info is LocalPostgreSqlCredentialsInfo postgre && value != null)
				{
					postgre.Port = (ushort)value.Value;
					OnPropertyChanged();
				}
			}
		}

		public string UserName
		{
			// Each kind keeps its account in its own class, hence one accessor per kind. Unknown
			// kinds read null and ignore writes.
			get { return Account(x => x.UserName, x => x.UserName, x => x.UserName, x => x.UserName, x => x.UserName, x => x.UserName, x => x.UserName); }
			set { SetAccount(x => x.UserName = value, x => x.UserName = value, x => x.UserName = value, x => x.UserName = value, x => x.UserName = value, x => x.UserName = value, x => x.UserName = value); }
		}

		public string Password
		{
			get { return Account(x => x.Password, x => x.Password, x => x.Password, x => x.Password, x => x.Password, x => x.Password, x => x.Password); }
			set { SetAccount(x => x.Password = value, x => x.Password = value, x => x.Password = value, x => x.Password = value, x => x.Password = value, x => x.Password = value, x => x.Password = value); }
		}

		/// <summary>True when the Windows account logs on (SQL Server only).</summary>
		public bool IsIntegratedSecurity
		{
			get
			{
				// Other kinds read false. Writes to them are ignored and raise no change.
				return (_info as LocalSqlCredentialsInfo)?.IsIntegratedSecurity
					?? (_info as RemoteSqlCredentialsInfo)?.IsIntegratedSecurity
					?? false;
			}
			set
			{
				if (_info is LocalSqlCredentialsInfo local)
				{
					local.IsIntegratedSecurity = value;
				}
				else if (_info is RemoteSqlCredentialsInfo remote)
				{
					remote.IsIntegratedSecurity = value;
				}
				else
				{
					return;
				}
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// When true, a user and a password are required even while the Windows account logs on.
		/// </summary>
		public bool DemandingIntegratedSecurity
		{
			get { return _demandingIntegratedSecurity; }
			set { SetField(ref _demandingIntegratedSecurity, value); }
		}

		public bool IsModelValid => Error == null;

		/// <summary>
		/// The first failing check wins, in the order server, user, password. It is null when all
		/// pass.
		/// </summary>
		public string Error => this[nameof(ServerName)] ?? this[nameof(UserName)] ?? this[nameof(Password)];

		public string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case nameof(ServerName):
						return string.IsNullOrWhiteSpace(ServerName) ? "Enter the server's name." : null;
					case nameof(UserName):
						// A user may be missing only while integrated security is on and not
						// demanded.
						return (DemandingIntegratedSecurity || !IsIntegratedSecurity) && string.IsNullOrWhiteSpace(UserName)
							? "Enter the user name."
							: null;
					case nameof(Password):
						// IsNullOrEmpty, not IsNullOrWhiteSpace: a password of spaces passes.
						return DemandingIntegratedSecurity && string.IsNullOrEmpty(Password)
							? "A scheduled job needs the user's password."
							: null;
					default:
						return null;
				}
			}
		}

		/// <summary>The credentials as the service takes them.</summary>
		public CredentialsShortInfo ToContract()
		{
			// The copy lets the caller change the result without touching this model.
			var info = Copy(_info);
			// A SQL Server's connection (remote, Azure) is named by its server, where the service reads it (as App Config's models name it).
			if (info is RemoteSqlCredentialsInfo || info is AzureSqlCredentialsInfo) info.Name = ServerName;
			return info;
		}

		public static CredentialsItemModel FromContract(CredentialsShortInfo info)
		{
			// Null gives null. A local PostgreSQL info gets its own subclass, and every other kind
			// gets this class.
			switch (info)
			{
				case null:
					return null;
				case LocalPostgreSqlCredentialsInfo localPostgre:
					return new LocalPostgreSqlCredentialsModel(localPostgre);
				default:
					return new CredentialsItemModel(info);
			}
		}

		public object Clone()
		{
			// The round trip makes a deep copy of the right subclass. DemandingIntegratedSecurity
			// is not in the contract, so it is copied by hand.
			var clone = FromContract(ToContract());
			clone.DemandingIntegratedSecurity = DemandingIntegratedSecurity;
			return clone;
		}

		/// <summary>
		/// Null when the info is of another kind.
		/// </summary>
		protected T Info<T>() where T : CredentialsShortInfo
		{
			return _info as T;
		}

		private string Account(
			Func<LocalSqlCredentialsInfo, string> local, Func<RemoteSqlCredentialsInfo, string> remote,
			Func<AzureSqlCredentialsInfo, string> azure, Func<PostgreSqlCredentialsInfo, string> postgre,
			Func<LocalPostgreSqlCredentialsInfo, string> localPostgre, Func<LocalMySqlCredentialsInfo, string> mySql,
			Func<PhpMyAdminCredentialsInfo, string> php)
		{
			switch (_info)
			{
				case LocalSqlCredentialsInfo x: return local(x);
				case RemoteSqlCredentialsInfo x: return remote(x);
				case AzureSqlCredentialsInfo x: return azure(x);
				case PostgreSqlCredentialsInfo x: return postgre(x);
				case LocalPostgreSqlCredentialsInfo x: return localPostgre(x);
				case LocalMySqlCredentialsInfo x: return mySql(x);
				case PhpMyAdminCredentialsInfo x: return php(x);
				default: return null;
			}
		}

		private void SetAccount(
			Action<LocalSqlCredentialsInfo> local, Action<RemoteSqlCredentialsInfo> remote,
			Action<AzureSqlCredentialsInfo> azure, Action<PostgreSqlCredentialsInfo> postgre,
			Action<LocalPostgreSqlCredentialsInfo> localPostgre, Action<LocalMySqlCredentialsInfo> mySql,
			Action<PhpMyAdminCredentialsInfo> php, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
		{
			switch (_info)
			{
				case LocalSqlCredentialsInfo x: local(x); break;
				case RemoteSqlCredentialsInfo x: remote(x); break;
				case AzureSqlCredentialsInfo x: azure(x); break;
				case PostgreSqlCredentialsInfo x: postgre(x); break;
				case LocalPostgreSqlCredentialsInfo x: localPostgre(x); break;
				case LocalMySqlCredentialsInfo x: mySql(x); break;
				case PhpMyAdminCredentialsInfo x: php(x); break;
				default: return;
			}
			OnPropertyChanged(name);
		}

		private static CredentialsShortInfo Copy(CredentialsShortInfo info)
		{
			// Deep copy through a DataContract round trip, with the two listed types passed as
			// known types.
			var serializer = new DataContractSerializer(typeof(CredentialsShortInfo), new[] { typeof(LocalPostgreSqlCredentialsInfo), typeof(AzureSqlCredentialsInfo) });
			using (var stream = new MemoryStream())
			{
				serializer.WriteObject(stream, info);
				// Rewind, or ReadObject would start at the end of what was just written.
				stream.Position = 0;
				return (CredentialsShortInfo)serializer.ReadObject(stream);
			}
		}
	}
}
