using System;
using System.Collections.Generic;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;

namespace Net.Tortevik.PRINORA.Context.Model.JobDetailLog
{
	/// <summary>
	/// What one run of a job backed up (its objects: databases, folders), as the restore window
	/// shows them, read from the service (<see cref="LoadRestoreObjectsCommand"/>), and how far
	/// each object's restore has gone: the service tells it over the desktop channel's callback
	/// while the window listens (until <see cref="DropListneRestoreAction"/>).
	/// </summary>
	public class RestoreObjectsModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private JobBackupObjectsInfo _objects;
		private DesktopAppServiceCallback _listened;

		public RestoreObjectsModel(long backupId, DesktopChannelHandler channel = null)
		{
			BackupId = backupId;
			_channel = channel;
			LoadRestoreObjectsCommand = CommandFactory.Create(p => Load());
		}

		public long BackupId { get; }

		public JobBackupObjectsInfo Objects
		{
			get { return _objects; }
			private set { SetField(ref _objects, value); }
		}

		/// <summary>Percent restored, by backup object id; an object leaves when its restore ends.</summary>
		public Dictionary<long, double> RestoreProgress { get; } = new Dictionary<long, double>();

		public DelegateCommand LoadRestoreObjectsCommand { get; }

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		private void Load()
		{
			Objects = Channel.RunF(s => s.LoadJobObjects(BackupId)).GetValueOrThrow();
			var state = Channel.RunF(s => s.LoadRestoreState()).GetValueOrThrow();
			lock (RestoreProgress)
			{
				RestoreProgress.Clear();
				if (state != null)
				{
					foreach (var pair in state)
					{
						RestoreProgress[pair.Key] = pair.Value;
					}
				}
			}
			OnPropertyChanged(nameof(RestoreProgress));
			ListenRestoreAction();
		}

		private void ListenRestoreAction()
		{
			DropListneRestoreAction();
			_listened = Channel.Callback;
			_listened.Notified += OnNotified;
		}

		public void DropListneRestoreAction()
		{
			if (_listened != null)
			{
				_listened.Notified -= OnNotified;
				_listened = null;
			}
		}

		private void OnNotified(object sender, CallbackEventArgs e)
		{
			lock (RestoreProgress)
			{
				switch (e.Name)
				{
					case nameof(global::PRINORA.Channel.Contract.OperationContract.ICallbackDesktopAppService.StartRestore):
						RestoreProgress[(long)e.Args[0]] = 0;
						break;
					case nameof(global::PRINORA.Channel.Contract.OperationContract.ICallbackDesktopAppService.ProgressRestore):
						RestoreProgress[(long)e.Args[0]] = (double)e.Args[1];
						break;
					case nameof(global::PRINORA.Channel.Contract.OperationContract.ICallbackDesktopAppService.EndRestore):
						RestoreProgress.Remove((long)e.Args[1]);
						break;
					default:
						return;
				}
			}
			OnPropertyChanged(nameof(RestoreProgress));
		}
	}
}
