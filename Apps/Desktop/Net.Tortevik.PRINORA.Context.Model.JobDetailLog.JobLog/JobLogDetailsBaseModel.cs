using System;
using System.Collections.Generic;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobLog;

namespace Net.Tortevik.PRINORA.Context.Model.JobDetailLog.JobLog
{
	/// <summary>
	/// The log of one run of a job (its backup id), as the log window shows it: the run's details
	/// and its records, read from the service in pages (<see cref="LoadCommand"/>, then
	/// <see cref="LoadMoreCommand"/>), filtered by the kind of message.
	/// </summary>
	public class JobLogDetailsBaseModel : ModelBase
	{
		public const int PageSize = 200;

		private readonly DesktopChannelHandler _channel;
		private JobLogDetailBase _detail;
		private MessageType _messageType = MessageType.All;
		private int _count;

		public JobLogDetailsBaseModel(int jobId, long backupId, DesktopChannelHandler channel = null)
		{
			JobId = jobId;
			BackupId = backupId;
			_channel = channel;
			LoadCommand = CommandFactory.Create(p => Load());
			LoadMoreCommand = CommandFactory.Create(p => LoadMore(), p => Records.Count < Count);
		}

		public int JobId { get; }

		public long BackupId { get; }

		public JobLogDetailBase Detail
		{
			get { return _detail; }
			private set { SetField(ref _detail, value); }
		}

		/// <summary>The kind of messages shown; changing it reads the log again.</summary>
		public MessageType MessageType
		{
			get { return _messageType; }
			set
			{
				if (SetField(ref _messageType, value))
				{
					LoadCommand.Execute(null);
				}
			}
		}

		/// <summary>How many records of that kind the run has.</summary>
		public int Count
		{
			get { return _count; }
			private set { SetField(ref _count, value); }
		}

		public List<JobLogRecord> Records { get; } = new List<JobLogRecord>();

		public DelegateCommand LoadCommand { get; }

		public DelegateCommand LoadMoreCommand { get; }

		private DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		/// <summary>A model of the run's log, read at once.</summary>
		public static JobLogDetailsBaseModel CreateInstanse(int jobId, long backupId)
		{
			var model = new JobLogDetailsBaseModel(jobId, backupId);
			model.LoadCommand.Execute(null);
			return model;
		}

		private void Load()
		{
			var type = MessageType;
			Detail = Channel.RunF(s => s.LoadJobLogDetail(BackupId, type)).GetValueOrThrow();
			Count = Channel.RunF(s => s.GetCountRecordsOfJobLogDetail(BackupId, type)).GetValueOrThrow();
			Records.Clear();
			LoadMore();
		}

		private void LoadMore()
		{
			var type = MessageType;
			long offset = Records.Count;
			var page = Channel.RunF(s => s.LoadChunkJobLogDetail(BackupId, offset, PageSize, type)).GetValueOrThrow();
			Records.AddRange(page ?? new JobLogRecord[0]);
			OnPropertyChanged(nameof(Records));
		}
	}
}
