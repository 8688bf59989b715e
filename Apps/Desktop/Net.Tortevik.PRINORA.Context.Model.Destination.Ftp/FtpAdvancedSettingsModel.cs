using System;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;

namespace Net.Tortevik.PRINORA.Context.Model.Destination.Ftp
{
	/// <summary>The advanced settings of an FTP destination, as its window edits them (on a copy).</summary>
	public class FtpAdvancedSettingsModel : ModelBase, ICloneable
	{
		/// <summary>
		/// The values live in this info object, which is never null, since FromContract replaces
		/// null with a new one.
		/// </summary>
		private FtpAdvancedSettingsInfo _info = new FtpAdvancedSettingsInfo();

		public bool ConnectPassiveLater
		{
			get { return _info.ConnectPassiveLater; }
			// Writes through and raises PropertyChanged every time, even for the same value, as do
			// the other setters.
			set { _info.ConnectPassiveLater = value; OnPropertyChanged(); }
		}

		public bool DisableInvalidPassiveModeAddressWorkaround
		{
			get { return _info.DisableInvalidPassiveModeAddressWorkaround; }
			set { _info.DisableInvalidPassiveModeAddressWorkaround = value; OnPropertyChanged(); }
		}

		public bool EnableControlConnectionFlushing
		{
			get { return _info.EnableControlConnectionFlushing; }
			set { _info.EnableControlConnectionFlushing = value; OnPropertyChanged(); }
		}

		public bool PauseBeforeUploadClose
		{
			get { return _info.PauseBeforeUploadClose; }
			set { _info.PauseBeforeUploadClose = value; OnPropertyChanged(); }
		}

		public bool UseLargeBuffers
		{
			get { return _info.UseLargeBuffers; }
			set { _info.UseLargeBuffers = value; OnPropertyChanged(); }
		}

		public bool EnableMlst
		{
			get { return _info.EnableMlst; }
			set { _info.EnableMlst = value; OnPropertyChanged(); }
		}

		public FtpAdvancedSettingsInfo ToContract()
		{
			// Hands out a clone, so later edits of the result don't reach this model.
			return (FtpAdvancedSettingsInfo)_info.Clone();
		}

		public static FtpAdvancedSettingsModel FromContract(FtpAdvancedSettingsInfo info)
		{
			// Clones the input too, so the model never shares its info with the caller.
			return new FtpAdvancedSettingsModel { _info = (FtpAdvancedSettingsInfo)info?.Clone() ?? new FtpAdvancedSettingsInfo() };
		}

		public object Clone()
		{
			return FromContract(_info);
		}
	}
}
