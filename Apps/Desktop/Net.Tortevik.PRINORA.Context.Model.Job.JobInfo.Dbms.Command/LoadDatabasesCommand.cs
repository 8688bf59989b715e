using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Dbms.Command
{
	/// <summary>
	/// Reads the databases of the job's server from the service (with the job's credentials) into
	/// the list; the databases chosen before stay chosen, and those the server no longer has go.
	/// </summary>
	public class LoadDatabasesCommand : AbstractCommand
	{
		private readonly Func<DesktopChannelHandler> _channel;

		public LoadDatabasesCommand(DatabaseItemsModel databaseItems, Func<DesktopChannelHandler> channel)
		{
			DatabaseItems = databaseItems ?? throw new ArgumentNullException(nameof(databaseItems));
			_channel = channel ?? throw new ArgumentNullException(nameof(channel));
		}

		public DatabaseItemsModel DatabaseItems { get; }

		public override bool CanExecute(object parameter)
		{
			return DatabaseItems.CredentialsId != null;
		}

		protected override void OnExecute(object parameter)
		{
			var credentialsId = DatabaseItems.CredentialsId
				?? throw new InvalidOperationException("The job has no connection to the database server.");
			var processId = Process.GetCurrentProcess().Id;
			var found = _channel().RunF(s => s.GetDatabases(credentialsId, new string[0], processId)).GetValueOrThrow() ?? new global::PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup.DbInfo[0];
			var selected = DatabaseItems.Databases.Where(x => x.IsSelected).Select(x => x.Name).ToList();
			DatabaseItems.Databases = new ObservableCollection<DatabaseModel>(
				found.Select(db => new DatabaseModel(db.Name, db.IsSystem) { IsSelected = selected.Contains(db.Name) }));
		}
	}
}
