using System;
using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms.Command;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms
{
	/// <summary>The databases a job backs up: the ones chosen, or every database but the system ones.</summary>
	public class DatabaseItemsModel : ModelBase, ICloneable
	{
		private bool _allNonSystemDatabases;
		private ObservableCollection<DatabaseModel> _databases = new ObservableCollection<DatabaseModel>();

		/// <param name="channel">The channel to the service; null: the app's.</param>
		public DatabaseItemsModel(DesktopChannelHandler channel = null)
		{
			_channel = channel;
			LoadDatabasesCommand = new LoadDatabasesCommand(this, () => _channel ?? AppModel.Instance.AppController.ChannelHandler);
		}

		private readonly DesktopChannelHandler _channel;

		/// <summary>The job's credentials on the server, which the databases are read with.</summary>
		public long? CredentialsId { get; set; }

		public LoadDatabasesCommand LoadDatabasesCommand { get; }

		public bool AllNonSystemDatabases
		{
			get { return _allNonSystemDatabases; }
			set { SetField(ref _allNonSystemDatabases, value); }
		}

		public ObservableCollection<DatabaseModel> Databases
		{
			get { return _databases; }
			set { SetField(ref _databases, value ?? new ObservableCollection<DatabaseModel>()); }
		}

		/// <summary>True when the job has something to back up.</summary>
		public bool HasAny => AllNonSystemDatabases || Databases.Any(x => x.IsSelected);

		public object Clone()
		{
			return Clone(x => new DatabaseModel(x.Name, x.IsSystem, x.IsSelected, x.Status, x.SourceDatabaseName));
		}

		/// <summary>A copy whose databases are made by <paramref name="copy"/> (the database window edits it).</summary>
		public DatabaseItemsModel Clone(Func<DatabaseModel, DatabaseModel> copy)
		{
			return new DatabaseItemsModel(_channel)
			{
				CredentialsId = CredentialsId,
				AllNonSystemDatabases = AllNonSystemDatabases,
				Databases = new ObservableCollection<DatabaseModel>(Databases.Select(copy))
			};
		}
	}
}
