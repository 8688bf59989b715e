/*
 * Holds a restore job's info for its page. Load keeps the service's RestoreJobInfo whole and turns
 * its saved items into editable database items. ToContract rebuilds the contract from those items
 * and the single-file info, and copies the other fields back from the loaded one. Save, called by
 * the base save command once the job has an id, sends that contract. The scan command fills
 * RestoreSource, which the items read their restore points from.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo;
using Net.Tortevik.PRINORA.Context.Model.Job.Restore.RestoreItems;
using Net.Tortevik.PRINORA.Context.Model.Job.Restore.RestoreSingle;
using PRINORA.Channel.Contract.DataContract.Restore;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Restore
{
	/// <summary>
	/// What a restore job restores, as its page edits it: the databases found on its destinations
	/// (each at a restore point, under its name or another), or one backup file; the rest of the
	/// job's info goes back as the service gave it.
	/// </summary>
	public class RestoreJobInfoModel : JobInfoModel
	{
		/// <summary>
		/// Keeps the fields this page does not edit for ToContract; it starts empty so ToContract
		/// works before any Load.
		/// </summary>
		private RestoreJobInfo _loaded = new RestoreJobInfo();
		private RestoreSingleDataModel _restoreSingleInfo = new RestoreSingleDataModel();

		public RestoreJobInfoModel(DesktopChannelHandler channel = null)
			: base(channel)
		{
			LoadRestoreSourceCommand = CommandFactory.Create(p => LoadRestoreSource());
		}

		public ObservableCollection<RestoreObjectItemBaseModel> RestoreItems { get; } = new ObservableCollection<RestoreObjectItemBaseModel>();

		public RestoreSingleDataModel RestoreSingleInfo
		{
			get { return _restoreSingleInfo; }
			set { SetField(ref _restoreSingleInfo, value ?? new RestoreSingleDataModel()); }
		}

		public RestoreSourceModel RestoreSource { get; } = new RestoreSourceModel();

		/// <summary>Scans the job's destinations for what it can restore (<see cref="RestoreSource"/>).</summary>
		public DelegateCommand LoadRestoreSourceCommand { get; }

		public void Load(RestoreJobInfo info)
		{
			_loaded = info ?? new RestoreJobInfo();
			RestoreItems.Clear();
			// Items are rebuilt on each Load with Saved status; their point is not matched to a
			// scan, so IsLast stays false.
			foreach (var item in _loaded.RestoreItemInfos ?? new RestoreItemInfo[0])
			{
				RestoreItems.Add(new RestoreObjectItemDbModel(this, RestoreObjectStatus.Saved)
				{
					ObjectName = item.RestoreObjectName,
					RestoreObjectPoint = new RestoreObjectPointDataModel(item.TimeStamp, false),
					IsUseRenaming = item.IsUseRenaming,
					RenameTo = item.RenameTo
				});
			}
			RestoreSingleInfo = RestoreSingleDataModel.FromContract(_loaded.RestoreJobSingleInfo);
		}

		/// <summary>The job's info with what the page edits.</summary>
		public RestoreJobInfo ToContract()
		{
			// The single info stays null when none was loaded and no object name is set. Items
			// without a name are dropped, so an unfilled row added on the page is not sent.
			return new RestoreJobInfo
			{
				EmailInfo = _loaded.EmailInfo,
				RestoreOpperationType = _loaded.RestoreOpperationType,
				RestoreOptions = _loaded.RestoreOptions,
				DecryptionInfo = _loaded.DecryptionInfo,
				ScriptsInfo = _loaded.ScriptsInfo,
				RestoreJobSingleInfo = _loaded.RestoreJobSingleInfo == null && string.IsNullOrEmpty(RestoreSingleInfo.ObjectName) ? null : RestoreSingleInfo.ToContract(),
				RestoreItemInfos = RestoreItems.OfType<RestoreObjectItemDbModel>().Where(x => !string.IsNullOrEmpty(x.ObjectName)).Select(x => x.ToContract()).ToArray()
			};
		}

		protected override int Save(DesktopChannelHandler channel, int jobId)
		{
			var info = ToContract();
			return channel.RunF(s => s.SaveRestoreJobInfo(jobId, info)).GetValueOrThrow();
		}

		private void LoadRestoreSource()
		{
			if (JobId == null)
			{
				throw new InvalidOperationException("The job is not saved yet.");
			}
			var jobId = JobId.Value;
			try
			{
				// A null reply leaves RestoreSource empty, since its Load treats null items as
				// none and clears any earlier error.
				RestoreSource.Load(this, Channel.RunF(s => s.SearchOnDestination(jobId, null)).GetValueOrThrow()?.RestoreItemInfos);
			}
			catch (ServiceOperationException ex)
			{
				// Only service failures become the source's message; other exceptions still leave
				// the command.
				RestoreSource.ErrorMessage = ex.Message;
			}
		}
	}
}
