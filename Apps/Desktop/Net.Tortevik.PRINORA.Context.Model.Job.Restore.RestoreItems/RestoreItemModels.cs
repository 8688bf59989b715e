using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Restore;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Restore.RestoreItems
{
	/// <summary>Whether a restore item came with the job (saved) or was added on the page.</summary>
	public enum RestoreObjectStatus
	{
		New,
		Saved
	}

	/// <summary>One backup of an object on the job's destinations.</summary>
	public class RestoreObjectPointDataModel
	{
		public RestoreObjectPointDataModel(DateTime timeStamp, bool isLast)
		{
			TimeStamp = timeStamp;
			IsLast = isLast;
		}

		public DateTime TimeStamp { get; }

		/// <summary>The object's newest backup.</summary>
		public bool IsLast { get; }

		public override string ToString()
		{
			return TimeStamp.ToString("g");
		}
	}

	/// <summary>An object found on the job's destinations, with its backups (newest first).</summary>
	public class RestoreObjectSourceModel
	{
		public RestoreObjectSourceModel(RestoreJobInfoModel restoreItemsModel, string objectName, IEnumerable<RestoreObjectPointDataModel> restorePoints)
		{
			RestoreItemsModel = restoreItemsModel;
			ObjectName = objectName;
			RestorePoints = restorePoints.ToList();
		}

		/// <summary>The restore job's info whose source listed it.</summary>
		public RestoreJobInfoModel RestoreItemsModel { get; }

		public string ObjectName { get; }

		public IList<RestoreObjectPointDataModel> RestorePoints { get; }
	}

	/// <summary>An object a restore job restores, under its own name or another.</summary>
	public abstract class RestoreObjectItemBaseModel : ModelBase, IObjectRestoreWithRenaming, ICloneable
	{
		private string _objectName;
		private bool _isUseRenaming;
		private string _renameTo = string.Empty;

		protected RestoreObjectItemBaseModel(RestoreJobInfoModel owner, RestoreObjectStatus status)
		{
			Owner = owner;
			Status = status;
		}

		public RestoreJobInfoModel Owner { get; }

		public RestoreObjectStatus Status { get; }

		public string ObjectName
		{
			get { return _objectName; }
			set
			{
				if (SetField(ref _objectName, value))
				{
					OnPropertyChanged(nameof(RestorePoints));
				}
			}
		}

		public bool IsUseRenaming
		{
			get { return _isUseRenaming; }
			set { SetField(ref _isUseRenaming, value); }
		}

		public string RenameTo
		{
			get { return _renameTo; }
			set { SetField(ref _renameTo, value); }
		}

		/// <summary>The object's backups on the job's destinations (none until they are scanned).</summary>
		public IList<RestoreObjectPointDataModel> RestorePoints => Owner?.RestoreSource.RestoreObjects.FirstOrDefault(x => x.ObjectName == ObjectName)?.RestorePoints ?? new RestoreObjectPointDataModel[0];

		public abstract object Clone();

		public override string ToString()
		{
			return ObjectName;
		}
	}

	/// <summary>A database a restore job restores from a backup on its destinations (the restore point).</summary>
	public class RestoreObjectItemDbModel : RestoreObjectItemBaseModel
	{
		private RestoreObjectPointDataModel _restoreObjectPoint;

		public RestoreObjectItemDbModel(RestoreJobInfoModel owner, RestoreObjectStatus status)
			: base(owner, status)
		{
		}

		public RestoreObjectPointDataModel RestoreObjectPoint
		{
			get { return _restoreObjectPoint; }
			set { SetField(ref _restoreObjectPoint, value); }
		}

		public RestoreItemInfo ToContract()
		{
			return new RestoreItemInfo
			{
				RestoreObjectName = ObjectName,
				TimeStamp = RestoreObjectPoint?.TimeStamp ?? default(DateTime),
				IsUseRenaming = IsUseRenaming,
				RenameTo = RenameTo
			};
		}

		public override object Clone()
		{
			return new RestoreObjectItemDbModel(Owner, Status) { ObjectName = ObjectName, RestoreObjectPoint = RestoreObjectPoint, IsUseRenaming = IsUseRenaming, RenameTo = RenameTo };
		}
	}
}
