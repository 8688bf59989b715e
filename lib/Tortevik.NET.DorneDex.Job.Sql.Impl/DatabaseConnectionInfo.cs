using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Ext;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Operations;
using Tortevik.SqlServerMeta;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// The connection settings of a SQL Server this agent backs up natively (root element
	/// DatabaseConnectionInfo of the stored credentials XML): the server (SERVER, SERVER\INSTANCE
	/// or HOST,PORT; empty: this machine's default instance), and either Windows authentication or
	/// a SQL login. Its operations make BACKUP/RESTORE statements (LocalDatabaseOperations).
	/// </summary>
	public class DatabaseConnectionInfo : IDatabaseConnectionInfo, IIntegratedSecurityDatabaseConnectionInfo, IWithCredentials
	{
		private readonly object _syncRoot = new object();
		/// <summary>
		/// Volatile together with the double check under the lock gives one operations object per
		/// instance, created on first use.
		/// </summary>
		private volatile IDatabaseOperations _databaseOperations;
		private string _server;
		private bool _integratedSecurity;
		private string _userName;
		private string _password;
		private int? _timeout;
		private bool _encrypt;
		private bool _trustServerCertificate;
		private ServerType _serverType = ServerType.LocalSqlServer;

		public DatabaseConnectionInfo()
		{
		}

		public DatabaseConnectionInfo(ServerType serverType)
		{
			_serverType = serverType;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public long? JobCredentialsId { get; set; }

		[XmlAttribute("Server")]
		public string Server { get => _server; set => Set(ref _server, value); }

		[XmlAttribute("IntegratedSecurity")]
		public bool IntegratedSecurity { get => _integratedSecurity; set => Set(ref _integratedSecurity, value); }

		[XmlAttribute("UserName")]
		public string UserName { get => _userName; set => Set(ref _userName, value); }

		[XmlAttribute("Password")]
		[XmlEncryption("Password")]
		public string Password { get => _password; set => Set(ref _password, value); }

		/// <summary>Seconds; an unset timeout reads as ConnectionDefs.LocalSqlShortTimeout.</summary>
		[XmlAttribute("Timeout")]
		public int Timeout
		{
			// The getter returns the default while the timeout is unset. Setting it, even to that
			// same default, stores the value and raises the event, because null never equals a
			// number.
			get => _timeout ?? ConnectionDefs.LocalSqlShortTimeout;
			set
			{
				if (_timeout == value) return;
				_timeout = value;
				RaisePropertyChanged();
			}
		}

		[XmlAttribute("Encrypt")]
		[XmlDefaultValue(false)]
		public bool Encrypt { get => _encrypt; set => Set(ref _encrypt, value); }

		[XmlAttribute("TrustServerCertificate")]
		[XmlDefaultValue(false)]
		public bool TrustServerCertificate { get => _trustServerCertificate; set => Set(ref _trustServerCertificate, value); }

		[XmlAttribute("ServerType")]
		public ServerType ServerType { get => _serverType; set => Set(ref _serverType, value); }

		public IDatabaseOperations DatabaseOperations
		{
			get
			{
				if (_databaseOperations == null)
				{
					lock (_syncRoot)
					{
						// The second check stops two threads that both saw null from each creating
						// an operations object.
						if (_databaseOperations == null)
							_databaseOperations = new LocalDatabaseOperations(this);
					}
				}

				return _databaseOperations;
			}
		}

		/// <summary>A local server is always defined: an empty name is this machine's default instance.</summary>
		public bool IsDefined => true;

		public string DefaultDatabaseName => "master";

		public string GetConnectionString(string initialDatabase, bool asynchronousProcessing = true)
		{
			return DatabaseConnectionInfoExt.CreateConnectionString(this, initialDatabase, asynchronousProcessing);
		}

		/// <summary>The server's own backup folder (its BackupDirectory setting).</summary>
		public string GetDefaultBackupFolder()
		{
			return SqlServerHelper.GetServerRegValue(this, "BackupDirectory");
		}

		public string GetBackupFolder(string subFolder)
		{
			return DatabaseConnectionInfoExt.GetBackupFolder(subFolder);
		}

		public bool CheckConnection(out string errorMessage)
		{
			return SqlServerHelper.CheckConnection(this, out errorMessage);
		}

		/// <summary>
		/// An empty Server names this machine's default instance, so the machine name stands for
		/// it.
		/// </summary>
		public string GetServerName() => string.IsNullOrEmpty(Server) ? Environment.MachineName : Server;

		public ServerType GetServerType() => ServerType;

		public string[] GetBackupExt() => new[] { ".bak" };

		public void Restore(string dbname, Dictionary<FileInfo, ObjectType> backupPoints, CancellationToken cancellationToken)
		{
			// The restore always uses default restore options.
			DatabaseOperations.RestoreDatabase(dbname, backupPoints, new CommonRestoreOptions(), cancellationToken);
		}

		/// <summary>A copy of the settings (not the id, the subscribers or the operations).</summary>
		public object Clone()
		{
			// Fields are copied instead of properties, so no events are raised and an unset
			// timeout stays unset rather than becoming the default.
			return new DatabaseConnectionInfo(_serverType)
			{
				_server = _server,
				_integratedSecurity = _integratedSecurity,
				_userName = _userName,
				_password = _password,
				_timeout = _timeout,
				_encrypt = _encrypt,
				_trustServerCertificate = _trustServerCertificate
			};
		}

		public override string ToString() => $"Server: \"{Server}\"; ServerType: \"{ServerType}\"; IntegratedSecurity: \"{IntegratedSecurity}\"; UserName: \"{UserName}\"";

		private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// Equal values, including equal strings, raise no event.
			if (EqualityComparer<T>.Default.Equals(field, value)) return;
			field = value;
			RaisePropertyChanged(propertyName);
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
