using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials.Commands;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.PostgreSql;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials
{
	/// <summary>
	/// The saved connections the connection window lists (those of <see cref="ServerTypes"/>, or
	/// all), the one chosen, and their commands: load them from the service, save the chosen one
	/// (checked first), test it (the service connects).
	/// </summary>
	public class CredentialsModel : ModelBase, INotifyPropertyChanging
	{
		private readonly DesktopChannelHandler _channel;
		private ObservableCollection<CredentialsItemModel> _credentialsCollection = new ObservableCollection<CredentialsItemModel>();
		private CredentialsItemModel _selectedCredentialsItem;

		public CredentialsModel(IEnumerable<ServerType> serverTypes = null, DesktopChannelHandler channel = null)
		{
			_channel = channel;
			ServerTypes = serverTypes?.ToArray();
			LoadCredentialsCommand = new LoadCredentialsCommand(this);
			SaveCredentialsCommand = CommandFactory.Create(p => Save(p as CredentialsItemModel ?? SelectedCredentialsItem));
			TestCredentialsCommand = CommandFactory.Create(Test);
			NewCredentialsCommand = CommandFactory.Create(p => New((p as EnumModel<ServerType>)?.Value ?? (ServerType)p));
		}

		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>The kinds of server listed (null: every kind).</summary>
		public ServerType[] ServerTypes { get; }

		public ObservableCollection<CredentialsItemModel> CredentialsCollection
		{
			get { return _credentialsCollection; }
			set { SetField(ref _credentialsCollection, value ?? new ObservableCollection<CredentialsItemModel>()); }
		}

		public CredentialsItemModel SelectedCredentialsItem
		{
			get { return _selectedCredentialsItem; }
			set
			{
				if (!ReferenceEquals(_selectedCredentialsItem, value))
				{
					OnPropertyChanging();
					_selectedCredentialsItem = value;
					OnPropertyChanged();
				}
			}
		}

		public LoadCredentialsCommand LoadCredentialsCommand { get; }

		/// <summary>Saves the connection given (or the chosen one); it takes the id the service gives.</summary>
		public DelegateCommand SaveCredentialsCommand { get; }

		/// <summary>Tests a connection: the parameter is a <see cref="CredentialsTestArgsModel"/> (which gets the result) or the connection.</summary>
		public DelegateCommand TestCredentialsCommand { get; }

		/// <summary>The kinds a new connection is made of here (a server and an account; of those listed).</summary>
		public EnumModel<ServerType>[] NewServerTypes => new[] { ServerType.MySqlServer, ServerType.RemoteSqlServer, ServerType.AzureSqlServer, ServerType.PhpMyAdminServer, ServerType.LocalPostgreSql }
			.Where(x => ServerTypes == null || ServerTypes.Contains(x))
			.Select(EnumModel<ServerType>.GetInstanse)
			.ToArray();

		/// <summary>Adds a new connection of the kind given (not saved yet) to the list and chooses it.</summary>
		public DelegateCommand NewCredentialsCommand { get; }

		internal DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		private void OnPropertyChanging([CallerMemberName] string name = null)
		{
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(name));
		}

		private void New(ServerType serverType)
		{
			CredentialsShortInfo info;
			switch (serverType)
			{
				case ServerType.MySqlServer: info = new LocalMySqlCredentialsInfo { MySqlPort = 3306 }; break;
				case ServerType.RemoteSqlServer: info = new RemoteSqlCredentialsInfo(); break;
				case ServerType.AzureSqlServer: info = new AzureSqlCredentialsInfo(); break;
				case ServerType.PhpMyAdminServer: info = new PhpMyAdminCredentialsInfo(); break;
				case ServerType.LocalPostgreSql: info = new LocalPostgreSqlCredentialsInfo { Port = 5432, DefaultDatabaseName = "postgres", SslMode = SslMode.Prefer }; break;
				default: throw new ArgumentOutOfRangeException(nameof(serverType), serverType, "No new connection of this kind is made here.");
			}
			info.ServerType = serverType;
			info.Name = "New " + EnumModel<ServerType>.GetInstanse(serverType).Name;
			var item = CredentialsItemModel.FromContract(info);
			CredentialsCollection.Add(item);
			SelectedCredentialsItem = item;
		}

		private void Save(CredentialsItemModel item)
		{
			if (item == null)
			{
				throw new InvalidOperationException("No connection is chosen.");
			}
			var error = item.Error;
			if (error != null)
			{
				throw new InvalidOperationException(error);
			}
			var info = item.ToContract();
			var saved = Channel.RunF(s => s.SaveCredentials(info)).GetValueOrThrow();
			item.Id = saved?.Id?.LocalId ?? item.Id;
		}

		private void Test(object parameter)
		{
			var args = parameter as CredentialsTestArgsModel ?? new CredentialsTestArgsModel(parameter as CredentialsItemModel ?? SelectedCredentialsItem);
			var item = args.CredentialsItem ?? throw new InvalidOperationException("No connection is chosen.");
			var error = item.Error;
			if (error != null)
			{
				args.ErrorMessage = error;
				args.IsSucces = false;
				return;
			}
			var testArgs = new CredentialsTestArgsInfo { Credentials = item.ToContract() };
			var result = Channel.RunF(s => s.TestJobCredentials(testArgs)).GetValueOrThrow();
			if (!args.IsCancelled)
			{
				args.ErrorMessage = result?.ErrorMessage;
				args.IsSucces = result?.IsSuccess ?? false;
			}
		}
	}
}
