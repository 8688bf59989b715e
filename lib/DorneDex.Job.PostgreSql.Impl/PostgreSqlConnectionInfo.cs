using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using DorneDex.Job.PostgreSql.Business;
using DorneDex.Job.PostgreSql.Business.Def;
using DorneDex.Job.PostgreSql.Impl.Operations;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using Tortevik.SqlServerMeta;

namespace DorneDex.Job.PostgreSql.Impl
{
	/// <summary>
	/// A PostgreSQL server reached over the network (optionally through an SSH tunnel) with the
	/// PostgreSQL client tools (psql, pg_dump, pg_restore). Every setting is kept as an XML
	/// attribute of the job's settings; passwords encrypted. Over SSH the tools talk to
	/// localhost:SshMappedPort (ConnectionHost/ConnectionPort), the tunnel's local end.
	/// </summary>
	public class PostgreSqlConnectionInfo : ILocalPostgreSqlConnectionInfo, ISshConnectionInfo
	{
		private readonly object _syncRoot = new object();
		/// <summary>
		/// Volatile, so the double-checked creation in DatabaseOperations publishes a fully built
		/// object to other threads.
		/// </summary>
		private volatile IDatabaseOperations _databaseOperations;

		private string _server;
		private ushort _port = PostgreSqlDef.DefaultPort;
		private string _login;
		private string _password;
		private string _defaultDatabaseName = PostgreSqlDef.DefaultDatabaseName;
		private SslMode _sslMode = SslMode.Prefer;
		private string _pathToBinFolder;
		private PasswordSetterType _passwordSetterType = PasswordSetterType.Environment;
		private bool _useSsh;
		private string _sshHost;
		private ushort _sshPort = 22;
		/// <summary>
		/// Stays 0 until set. Over SSH it is the local port the tools connect to (ConnectionPort).
		/// </summary>
		private ushort _sshMappedPort;
		private string _sshUsername;
		private string _sshPassword;
		private SshAuthenticationMethod _sshAuthenticationMethod = SshAuthenticationMethod.ByPassword;
		private string _sshPrivateKey;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// XmlIgnore keeps this out of the saved settings.
		/// </summary>
		[XmlIgnore]
		public long? JobCredentialsId { get; set; }

		[XmlAttribute("Server")]
		public string Server { get => _server; set => Set(ref _server, value); }

		[XmlAttribute("Port")]
		public ushort Port { get => _port; set => Set(ref _port, value); }

		[XmlAttribute("Login")]
		public string Login { get => _login; set => Set(ref _login, value); }

		[XmlAttribute("Password"), XmlEncryption("Password")]
		public string Password { get => _password; set => Set(ref _password, value); }

		[XmlAttribute("DefaultDatabaseName")]
		public string DefaultDatabaseName
		{
			// Null or empty falls back to the default name, so readers never see an empty name.
			// The field itself may still hold the empty value.
			get => string.IsNullOrEmpty(_defaultDatabaseName) ? PostgreSqlDef.DefaultDatabaseName : _defaultDatabaseName;
			set => Set(ref _defaultDatabaseName, value);
		}

		[XmlAttribute("SslMode")]
		public SslMode SslMode { get => _sslMode; set => Set(ref _sslMode, value); }

		[XmlAttribute("PathToBinFolder")]
		public string PathToBinFolder { get => _pathToBinFolder; set => Set(ref _pathToBinFolder, value); }

		[XmlAttribute("PasswordSetterType")]
		public PasswordSetterType PasswordSetterType { get => _passwordSetterType; set => Set(ref _passwordSetterType, value); }

		/// <summary>
		/// Virtual. ConnectionHost and ConnectionPort read it, so an override changes both.
		/// </summary>
		[XmlAttribute("UseSsh")]
		public virtual bool UseSsh { get => _useSsh; set => Set(ref _useSsh, value); }

		[XmlAttribute("SshHostname")]
		public string SshHost { get => _sshHost; set => Set(ref _sshHost, value); }

		[XmlAttribute("SshPort")]
		public ushort SshPort { get => _sshPort; set => Set(ref _sshPort, value); }

		[XmlAttribute("SshMappedPort")]
		public ushort SshMappedPort { get => _sshMappedPort; set => Set(ref _sshMappedPort, value); }

		[XmlAttribute("SshUserName")]
		public string SshUsername { get => _sshUsername; set => Set(ref _sshUsername, value); }

		[XmlAttribute("SshPassword"), XmlEncryption("SshPassword")]
		public string SshPassword { get => _sshPassword; set => Set(ref _sshPassword, value); }

		[XmlAttribute("SshAuthenticationMethod")]
		public SshAuthenticationMethod SshAuthenticationMethod { get => _sshAuthenticationMethod; set => Set(ref _sshAuthenticationMethod, value); }

		[XmlAttribute("SshPrivateKey"), XmlEncryption("SshPrivateKey")]
		public string SshPrivateKey { get => _sshPrivateKey; set => Set(ref _sshPrivateKey, value); }

		/// <summary>The host the tools connect to: the tunnel's local end over SSH, else the server.</summary>
		[XmlIgnore]
		public string ConnectionHost => UseSsh ? "localhost" : Server;

		/// <summary>
		/// With UseSsh on, Port 5432 and SshMappedPort 15432, this gives 15432.
		/// </summary>
		[XmlIgnore]
		public ushort ConnectionPort => UseSsh ? SshMappedPort : Port;

		[XmlIgnore]
		public IDatabaseOperations DatabaseOperations
		{
			get
			{
				// Built once per instance on first use. The lock keeps two threads from each
				// making one.
				if (_databaseOperations == null)
				{
					lock (_syncRoot)
					{
						if (_databaseOperations == null)
						{
							_databaseOperations = new PostgreSqlDatabaseOperations(this);
						}
					}
				}

				return _databaseOperations;
			}
		}

		/// <summary>
		/// Only Server is checked. A connection with just a server name counts as defined.
		/// </summary>
		[XmlIgnore]
		public bool IsDefined => !string.IsNullOrEmpty(Server);

		[XmlIgnore]
		public ServerType ServerType => GetServerType();

		/// <summary>
		/// Virtual so a derived connection can report another server type. ServerType reads through
		/// it.
		/// </summary>
		public virtual ServerType GetServerType() => ServerType.PostgreSql;

		/// <summary>PostgreSQL is reached only through its command-line tools.</summary>
		public string GetConnectionString(string initialDatabase, bool asynchronousProcessing = true)
		{
			throw new InvalidOperationException("PostgreSql doesn't support connection string.");
		}

		public string GetDefaultBackupFolder() => WorkingFolders.GetCommonBackupFolder(null);

		public string GetBackupFolder(string subFolder) => WorkingFolders.GetCommonBackupFolder(subFolder);

		public bool CheckConnection(out string errorMessage) => DatabaseOperations.CheckConnection(out errorMessage);

		public string GetServerName() => Server;

		[Obsolete]
		public string[] GetBackupExt() => new[] { ".sql", ".custom", ".tar" };

		public void Restore(string dbname, Dictionary<FileInfo, ObjectType> backupPoints, CancellationToken cancellationToken)
		{
			// Restores with default restore options.
			DatabaseOperations.RestoreDatabase(dbname, backupPoints, new CommonRestoreOptions(), cancellationToken);
		}

		/// <summary>Copies the settings (not the cached operations).</summary>
		public virtual object Clone()
		{
			// MemberwiseClone would share the cached operations, which are bound to the source
			// object, and the event's subscribers. Both are reset so the clone stands alone.
			var clone = (PostgreSqlConnectionInfo)MemberwiseClone();
			clone._databaseOperations = null;
			clone.PropertyChanged = null;
			return clone;
		}

		protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// An equal value raises nothing, so setting the same value twice is silent.
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return;
			}

			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public override string ToString()
		{
			// The passwords, SSH user and private key are left out of this text.
			return $"Server: \"{Server}\"; Port: \"{Port}\"; Login: \"{Login}\"; DefaultDatabaseName: \"{DefaultDatabaseName}\"; SslMode: \"{SslMode}\"; " +
				$"PasswordSetterType: \"{PasswordSetterType}\"; PathToBinFolder: \"{PathToBinFolder}\"; UseSsh: \"{UseSsh}\"";
		}
	}
}
