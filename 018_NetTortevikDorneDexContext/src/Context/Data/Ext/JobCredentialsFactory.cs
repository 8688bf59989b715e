/*
 * Turns the current row of a DbDataReader into job credential objects. The constructor resolves
 * all eight column ordinals once, so the result set must expose every named column. Each later
 * call then reads whatever row the caller has advanced the reader to. Create picks a subclass by
 * server type and derives user details from the connection string. CreateShort fills only the
 * common fields, and CreateRaw returns the raw connection string. When the stored server type is
 * missing or undefined, it is guessed from the Name column.
 */
using System;
using System.Data.Common;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Tortevik.SqlServerMeta;
namespace Net.Tortevik.DorneDex.Context.Context.Data.Ext
{
	internal class JobCredentialsFactory
	{
		/// <summary>
		/// Holds column ordinals cached by SetReader, so reading a row never looks up columns by
		/// name.
		/// </summary>
		private struct ReaderFields
		{
			public int JobCredentialsIdField;

			public int NameField;

			public int JobCredentialsField;

			public int SqlConnectionField;

			public int VersionField;

			public int ServerTypeField;

			public int OidField;

			public int JobCredentialsGlobalIdField;
		}

		private DbDataReader _reader;

		private ReaderFields _readerFields;

		/// <summary>
		/// Calls GetCurrentClassLogger on every access, which is why Create reads it once into a
		/// local.
		/// </summary>
		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The private setter re-resolves ordinals only when a different non-null reader is
		/// assigned; assigning the same reader again keeps the cached ordinals.
		/// </summary>
		public DbDataReader Reader
		{
			get
			{
				return _reader;
			}
			private set
			{
				if (_reader != value)
				{
					_reader = value;
					if (_reader != null)
					{
						SetReader(_reader);
					}
				}
			}
		}

		public JobCredentialsFactory(DbDataReader reader)
		{
			// Null is rejected here, so on construction the setter always sees a new non-null
			// reader and runs SetReader.
			Reader = reader ?? throw new ArgumentNullException("reader");
		}

		private void SetReader(DbDataReader reader)
		{
			// GetOrdinal throws if any of these columns is absent, so construction fails for such
			// a result set even when the caller only wants CreateShort or CreateRaw.
			_readerFields = new ReaderFields
			{
				JobCredentialsIdField = reader.GetOrdinal("JobCredentialsId"),
				NameField = reader.GetOrdinal("Name"),
				JobCredentialsField = reader.GetOrdinal("JobCredentials"),
				SqlConnectionField = reader.GetOrdinal("SqlConnection"),
				VersionField = reader.GetOrdinal("Version"),
				ServerTypeField = reader.GetOrdinal("ServerType"),
				OidField = reader.GetOrdinal("Oid"),
				JobCredentialsGlobalIdField = reader.GetOrdinal("JobCredentialsGlobalId")
			};
		}

		/// <summary>
		/// Builds the full credential object for the current row. Any failure, including an
		/// unsupported server type, is logged and then rethrown unchanged.
		/// </summary>
		public JobCredentialsShortInfo Create()
		{
			Logger log = Log;
			log.Debug("{0}. Begin.", "Create");
			JobCredentialsShortInfo jobCredentialsShortInfo;
			try
			{
				// ReadServerType replaces a null or Undefined stored value with a guess based on
				// Name.
				ServerType serverType = ReadServerType();
				log.Debug("{0}. ServerType: \"{1}\".", "Create", serverType);
				switch (serverType)
				{
				case ServerType.LocalSqlServer:
					jobCredentialsShortInfo = CreateLocalSqlJobCredentialsInfo(serverType);
					break;
				case ServerType.AzureSqlServer:
					jobCredentialsShortInfo = CreateAzureSqlJobCredentialsInfo(serverType);
					break;
				case ServerType.AmazonRdsSqlServer:
					jobCredentialsShortInfo = CreateAmazonRdsSqlJobCredentialsInfo(serverType);
					break;
				case ServerType.RemoteSqlServer:
					jobCredentialsShortInfo = CreateRemoteSqlJobCredentialsInfo(serverType);
					break;
				case ServerType.MySqlServer:
					jobCredentialsShortInfo = CreateLocalMySqlJobCredentialsInfo(serverType);
					break;
				case ServerType.PhpMyAdminServer:
					jobCredentialsShortInfo = CreateLocalPhpMyAdminJobCredentialsInfo(serverType);
					break;
				case ServerType.PostgreSql:
					jobCredentialsShortInfo = CreatePostgresqlJobCredentialsInfo(serverType);
					break;
				case ServerType.LocalPostgreSql:
					jobCredentialsShortInfo = CreateLocalPostgreSqlJobCredentialsInfo(serverType);
					break;
				default:
					// A stored byte that maps to no handled member ends here. Undefined cannot
					// reach this point, because ReadServerType has already replaced it.
					throw new InvalidOperationException($"Unsupported server type: \"{serverType}\".");
				}
				// Overwrites the Oid each builder has set. A null column gives null here, whereas
				// the builders used string.Empty, so callers of Create see null.
				jobCredentialsShortInfo.Oid = (Reader.IsDBNull(_readerFields.OidField) ? null : Reader.GetString(_readerFields.OidField));
			}
			catch (Exception ex)
			{
				log.Error(ex, "Create");
				throw;
			}
			log.Debug("{0}. Return: \"{1}\".", "Create", jobCredentialsShortInfo);
			return jobCredentialsShortInfo;
		}

		/// <summary>
		/// Reads the shared columns, then splits the connection string together with the stored job
		/// credentials into an integrated-security flag, a user name and a password.
		/// </summary>
		private LocalSqlJobCredentialsInfo CreateLocalSqlJobCredentialsInfo(ServerType serverType)
		{
			LocalSqlJobCredentialsInfo info = new LocalSqlJobCredentialsInfo
			{
				Name = (_reader.IsDBNull(_readerFields.NameField) ? null : _reader.GetString(_readerFields.NameField)),
				ServerType = serverType,
				Version = (_reader.IsDBNull(_readerFields.VersionField) ? 0 : _reader.GetInt32(_readerFields.VersionField)),
				JobCredentials = (_reader.IsDBNull(_readerFields.JobCredentialsField) ? null : _reader.GetString(_readerFields.JobCredentialsField)),
				SqlConnection = (_reader.IsDBNull(_readerFields.SqlConnectionField) ? null : _reader.GetString(_readerFields.SqlConnectionField)),
				Oid = (_reader.IsDBNull(_readerFields.OidField) ? string.Empty : _reader.GetString(_readerFields.OidField))
			};
			SetId(info);
			bool isIntegratedSecurity;
			string userName;
			string password;
			LocalSqlJobCredentialsInfo.Extract(info.SqlConnection, info.JobCredentials, out isIntegratedSecurity, out userName, out password);
			info.IsIntegratedSecurity = isIntegratedSecurity;
			// UserName receives what UserCredentials.CombineUserName builds from both the user
			// name and the password, not the bare user name.
			info.UserName = UserCredentials.CombineUserName(userName, password);
			return info;
		}

		/// <summary>
		/// Builds Id from JobCredentialsId, adding the global id only when both are present. A null
		/// JobCredentialsId leaves Id null even if a global id exists. For example,
		/// JobCredentialsId 5 with a null global id gives JobCredentialsId(5), and 5 with 12 gives
		/// JobCredentialsId(5, 12).
		/// </summary>
		private void SetId(JobCredentialsShortInfo localSqlJobCredentialsInfo)
		{
			long? jobCredentialsId = _reader.IsDBNull(_readerFields.JobCredentialsIdField) ? null : new long?(_reader.GetInt64(_readerFields.JobCredentialsIdField));
			long? globalId = _reader.IsDBNull(_readerFields.JobCredentialsGlobalIdField) ? null : new long?(_reader.GetInt64(_readerFields.JobCredentialsGlobalIdField));
			if (!jobCredentialsId.HasValue)
			{
				localSqlJobCredentialsInfo.Id = null;
				return;
			}
			localSqlJobCredentialsInfo.Id = (globalId.HasValue ? new JobCredentialsId(jobCredentialsId.Value, globalId.Value) : new JobCredentialsId(jobCredentialsId.Value));
		}

		/// <summary>
		/// Uses the same column mapping as the local SQL Server builder, but takes only a user name
		/// from the connection string. JobCredentials is kept as read and not parsed.
		/// </summary>
		private AzureSqlJobCredentialsInfo CreateAzureSqlJobCredentialsInfo(ServerType serverType)
		{
			AzureSqlJobCredentialsInfo info = new AzureSqlJobCredentialsInfo
			{
				Name = (_reader.IsDBNull(_readerFields.NameField) ? null : _reader.GetString(_readerFields.NameField)),
				ServerType = serverType,
				Version = (_reader.IsDBNull(_readerFields.VersionField) ? 0 : _reader.GetInt32(_readerFields.VersionField)),
				JobCredentials = (_reader.IsDBNull(_readerFields.JobCredentialsField) ? null : _reader.GetString(_readerFields.JobCredentialsField)),
				SqlConnection = (_reader.IsDBNull(_readerFields.SqlConnectionField) ? null : _reader.GetString(_readerFields.SqlConnectionField)),
				Oid = (_reader.IsDBNull(_readerFields.OidField) ? string.Empty : _reader.GetString(_readerFields.OidField))
			};
			SetId(info);
			AzureSqlJobCredentialsInfo.Extract(info.SqlConnection, out var userName);
			info.UserName = userName;
			return info;
		}

		/// <summary>
		/// Maps the columns the same way; the user name comes from the connection string alone.
		/// </summary>
		private AmazonRdsSqlJobCredentialsInfo CreateAmazonRdsSqlJobCredentialsInfo(ServerType serverType)
		{
			AmazonRdsSqlJobCredentialsInfo info = new AmazonRdsSqlJobCredentialsInfo
			{
				Name = (_reader.IsDBNull(_readerFields.NameField) ? null : _reader.GetString(_readerFields.NameField)),
				ServerType = serverType,
				Version = (_reader.IsDBNull(_readerFields.VersionField) ? 0 : _reader.GetInt32(_readerFields.VersionField)),
				JobCredentials = (_reader.IsDBNull(_readerFields.JobCredentialsField) ? null : _reader.GetString(_readerFields.JobCredentialsField)),
				SqlConnection = (_reader.IsDBNull(_readerFields.SqlConnectionField) ? null : _reader.GetString(_readerFields.SqlConnectionField)),
				Oid = (_reader.IsDBNull(_readerFields.OidField) ? string.Empty : _reader.GetString(_readerFields.OidField))
			};
			SetId(info);
			AmazonRdsSqlJobCredentialsInfo.Extract(info.SqlConnection, out var userName);
			info.UserName = userName;
			return info;
		}

		/// <summary>
		/// Parses the flag, user name and password like the local SQL Server builder, but through
		/// the remote type's Extract.
		/// </summary>
		private RemoteSqlJobCredentialsInfo CreateRemoteSqlJobCredentialsInfo(ServerType serverType)
		{
			RemoteSqlJobCredentialsInfo info = new RemoteSqlJobCredentialsInfo
			{
				Name = (_reader.IsDBNull(_readerFields.NameField) ? null : _reader.GetString(_readerFields.NameField)),
				ServerType = serverType,
				Version = (_reader.IsDBNull(_readerFields.VersionField) ? 0 : _reader.GetInt32(_readerFields.VersionField)),
				JobCredentials = (_reader.IsDBNull(_readerFields.JobCredentialsField) ? null : _reader.GetString(_readerFields.JobCredentialsField)),
				SqlConnection = (_reader.IsDBNull(_readerFields.SqlConnectionField) ? null : _reader.GetString(_readerFields.SqlConnectionField)),
				Oid = (_reader.IsDBNull(_readerFields.OidField) ? string.Empty : _reader.GetString(_readerFields.OidField))
			};
			SetId(info);
			bool isIntegratedSecurity;
			string userName;
			string password;
			RemoteSqlJobCredentialsInfo.Extract(info.SqlConnection, info.JobCredentials, out isIntegratedSecurity, out userName, out password);
			info.IsIntegratedSecurity = isIntegratedSecurity;
			info.UserName = UserCredentials.CombineUserName(userName, password);
			return info;
		}

		/// <summary>
		/// Selected for ServerType.MySqlServer; the user name comes from the connection string
		/// only.
		/// </summary>
		private LocalMySqlJobCredentialsInfo CreateLocalMySqlJobCredentialsInfo(ServerType serverType)
		{
			LocalMySqlJobCredentialsInfo info = new LocalMySqlJobCredentialsInfo
			{
				Name = (_reader.IsDBNull(_readerFields.NameField) ? null : _reader.GetString(_readerFields.NameField)),
				ServerType = serverType,
				Version = (_reader.IsDBNull(_readerFields.VersionField) ? 0 : _reader.GetInt32(_readerFields.VersionField)),
				JobCredentials = (_reader.IsDBNull(_readerFields.JobCredentialsField) ? null : _reader.GetString(_readerFields.JobCredentialsField)),
				SqlConnection = (_reader.IsDBNull(_readerFields.SqlConnectionField) ? null : _reader.GetString(_readerFields.SqlConnectionField)),
				Oid = (_reader.IsDBNull(_readerFields.OidField) ? string.Empty : _reader.GetString(_readerFields.OidField))
			};
			SetId(info);
			LocalMySqlJobCredentialsInfo.Extract(info.SqlConnection, out var userName);
			info.UserName = userName;
			return info;
		}

		/// <summary>
		/// Selected for ServerType.PhpMyAdminServer; the user name comes from the connection string
		/// only.
		/// </summary>
		private PhpMyAdminJobCredentialsInfo CreateLocalPhpMyAdminJobCredentialsInfo(ServerType serverType)
		{
			PhpMyAdminJobCredentialsInfo info = new PhpMyAdminJobCredentialsInfo
			{
				Name = (_reader.IsDBNull(_readerFields.NameField) ? null : _reader.GetString(_readerFields.NameField)),
				ServerType = serverType,
				Version = (_reader.IsDBNull(_readerFields.VersionField) ? 0 : _reader.GetInt32(_readerFields.VersionField)),
				JobCredentials = (_reader.IsDBNull(_readerFields.JobCredentialsField) ? null : _reader.GetString(_readerFields.JobCredentialsField)),
				SqlConnection = (_reader.IsDBNull(_readerFields.SqlConnectionField) ? null : _reader.GetString(_readerFields.SqlConnectionField)),
				Oid = (_reader.IsDBNull(_readerFields.OidField) ? string.Empty : _reader.GetString(_readerFields.OidField))
			};
			SetId(info);
			PhpMyAdminJobCredentialsInfo.Extract(info.SqlConnection, out var userName);
			info.UserName = userName;
			return info;
		}

		/// <summary>
		/// Selected for ServerType.PostgreSql; the user name comes from the connection string only.
		/// </summary>
		private PostgresqlJobCredentialsInfo CreatePostgresqlJobCredentialsInfo(ServerType serverType)
		{
			PostgresqlJobCredentialsInfo info = new PostgresqlJobCredentialsInfo
			{
				Name = (_reader.IsDBNull(_readerFields.NameField) ? null : _reader.GetString(_readerFields.NameField)),
				ServerType = serverType,
				Version = (_reader.IsDBNull(_readerFields.VersionField) ? 0 : _reader.GetInt32(_readerFields.VersionField)),
				JobCredentials = (_reader.IsDBNull(_readerFields.JobCredentialsField) ? null : _reader.GetString(_readerFields.JobCredentialsField)),
				SqlConnection = (_reader.IsDBNull(_readerFields.SqlConnectionField) ? null : _reader.GetString(_readerFields.SqlConnectionField)),
				Oid = (_reader.IsDBNull(_readerFields.OidField) ? string.Empty : _reader.GetString(_readerFields.OidField))
			};
			SetId(info);
			PostgresqlJobCredentialsInfo.Extract(info.SqlConnection, out var userName);
			info.UserName = userName;
			return info;
		}

		/// <summary>
		/// Selected for ServerType.LocalPostgreSql; the user name comes from the connection string
		/// only.
		/// </summary>
		private LocalPostgreSqlJobCredentialsInfo CreateLocalPostgreSqlJobCredentialsInfo(ServerType serverType)
		{
			LocalPostgreSqlJobCredentialsInfo info = new LocalPostgreSqlJobCredentialsInfo
			{
				Name = (_reader.IsDBNull(_readerFields.NameField) ? null : _reader.GetString(_readerFields.NameField)),
				ServerType = serverType,
				Version = (_reader.IsDBNull(_readerFields.VersionField) ? 0 : _reader.GetInt32(_readerFields.VersionField)),
				JobCredentials = (_reader.IsDBNull(_readerFields.JobCredentialsField) ? null : _reader.GetString(_readerFields.JobCredentialsField)),
				SqlConnection = (_reader.IsDBNull(_readerFields.SqlConnectionField) ? null : _reader.GetString(_readerFields.SqlConnectionField)),
				Oid = (_reader.IsDBNull(_readerFields.OidField) ? string.Empty : _reader.GetString(_readerFields.OidField))
			};
			SetId(info);
			LocalPostgreSqlJobCredentialsInfo.Extract(info.SqlConnection, out var userName);
			info.UserName = userName;
			return info;
		}

		/// <summary>
		/// Returns the base type with only ServerType, Name, Version and Id filled. Connection
		/// string, job credentials and Oid are not read, and unlike Create there is no logging or
		/// catch.
		/// </summary>
		public JobCredentialsShortInfo CreateShort()
		{
			DbDataReader reader = Reader;
			JobCredentialsShortInfo jobCredentialsShortInfo = new JobCredentialsShortInfo
			{
				ServerType = ReadServerType(),
				Name = (reader.IsDBNull(_readerFields.NameField) ? null : reader.GetString(_readerFields.NameField)),
				Version = (reader.IsDBNull(_readerFields.VersionField) ? 0 : reader.GetInt32(_readerFields.VersionField))
			};
			SetId(jobCredentialsShortInfo);
			return jobCredentialsShortInfo;
		}

		/// <summary>
		/// Unlike the other builders, this maps a null Name or SqlConnection to string.Empty. It
		/// reads only the local id and ignores the global id.
		/// </summary>
		public SqlConnectionRaw CreateRaw()
		{
			ServerType serverType = ReadServerType();
			DbDataReader reader = Reader;
			return new SqlConnectionRaw
			{
				JobCredentialsId = ((!reader.IsDBNull(_readerFields.JobCredentialsIdField)) ? new long?(reader.GetInt64(_readerFields.JobCredentialsIdField)) : null),
				ServerType = serverType,
				Name = (reader.IsDBNull(_readerFields.NameField) ? string.Empty : reader.GetString(_readerFields.NameField)),
				SqlConnection = (reader.IsDBNull(_readerFields.SqlConnectionField) ? string.Empty : reader.GetString(_readerFields.SqlConnectionField))
			};
		}

		private ServerType ReadServerType()
		{
			// A null column is cast from 0. If the result, or a stored value, equals
			// ServerType.Undefined, the type is guessed from Name instead.
			ServerType serverType = (ServerType)(_reader.IsDBNull(_readerFields.ServerTypeField) ? 0 : _reader.GetByte(_readerFields.ServerTypeField));
			if (serverType == ServerType.Undefined)
			{
				DbDataReader reader = Reader;
				serverType = EvaluateServerType(reader.IsDBNull(_readerFields.NameField) ? string.Empty : reader.GetString(_readerFields.NameField));
			}
			return serverType;
		}

		/// <summary>
		/// Chooses between only two types. A name containing database.windows.net anywhere, in any
		/// letter case, gives AzureSqlServer; a null, empty or any other name gives LocalSqlServer.
		/// </summary>
		public static ServerType EvaluateServerType(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return ServerType.LocalSqlServer;
			}
			if (name.IndexOf("database.windows.net", StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				return ServerType.AzureSqlServer;
			}
			return ServerType.LocalSqlServer;
		}
	}
}
