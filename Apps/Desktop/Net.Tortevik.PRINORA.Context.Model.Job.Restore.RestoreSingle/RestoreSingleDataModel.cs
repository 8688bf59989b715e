using System;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Restore;

namespace Net.Tortevik.PRINORA.Context.Model.Job.Restore.RestoreSingle
{
	/// <summary>The one backup file a restore job restores (by file), under its database's name or another.</summary>
	public class RestoreSingleDataModel : ModelBase, IObjectRestoreWithRenaming, ICloneable
	{
		private string _objectName;
		private string _pathToFile;
		private bool _isUseRenaming;
		private string _renameTo;

		public string ObjectName
		{
			get { return _objectName; }
			set { SetField(ref _objectName, value); }
		}

		public string PathToFile
		{
			get { return _pathToFile; }
			set { SetField(ref _pathToFile, value); }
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

		public RestoreJobSingleInfo ToContract()
		{
			// RenameTo is kept even when IsUseRenaming is off.
			return new RestoreJobSingleInfo { ObjectName = ObjectName, PathToFile = PathToFile, IsUseRenaming = IsUseRenaming, RenameTo = RenameTo };
		}

		public static RestoreSingleDataModel FromContract(RestoreJobSingleInfo info)
		{
			// Null info gives an empty model.
			return info == null
				? new RestoreSingleDataModel()
				: new RestoreSingleDataModel { ObjectName = info.ObjectName, PathToFile = info.PathToFile, IsUseRenaming = info.IsUseRenaming, RenameTo = info.RenameTo };
		}

		public object Clone()
		{
			// Cloning round-trips through the contract, so a field missing from ToContract or
			// FromContract is lost in clones.
			return FromContract(ToContract());
		}
	}
}
