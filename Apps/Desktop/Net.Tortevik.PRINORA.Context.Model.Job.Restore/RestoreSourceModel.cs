using System;
using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.Restore.RestoreItems;
using PRINORA.Channel.Contract.DataContract.Restore;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Restore
{
	/// <summary>
	/// What a restore job can restore from its destinations (the service's SearchOnDestination): each
	/// object with its backups (restore points, the newest marked last), or why the scan failed.
	/// </summary>
	public class RestoreSourceModel : ModelBase
	{
		private string _errorMessage;

		public ObservableCollection<RestoreObjectSourceModel> RestoreObjects { get; } = new ObservableCollection<RestoreObjectSourceModel>();

		/// <summary>Why the destinations could not be scanned (null: scanned).</summary>
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { SetField(ref _errorMessage, value); }
		}

		public void Load(RestoreJobInfoModel owner, RestoreItemInfo[] items)
		{
			RestoreObjects.Clear();
			foreach (var group in (items ?? new RestoreItemInfo[0]).GroupBy(x => x.RestoreObjectName).OrderBy(x => x.Key))
			{
				var last = group.Max(x => x.TimeStamp);
				RestoreObjects.Add(new RestoreObjectSourceModel(owner, group.Key,
					group.OrderByDescending(x => x.TimeStamp).Select(x => new RestoreObjectPointDataModel(x.TimeStamp, x.TimeStamp == last))));
			}
			ErrorMessage = null;
		}
	}
}
