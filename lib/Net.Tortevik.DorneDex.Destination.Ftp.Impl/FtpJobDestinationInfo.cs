using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Destination.Ftp.Impl
{
	/// <summary>A job's use of an FTP destination: its folder and the keep-alive during long transfers.</summary>
	public class FtpJobDestinationInfo : JobDestinationInfoBase
	{
		public const int DefaultKeepAliveInterval = 60;

		private string _path;
		private bool _keepAliveDuringTransfer;
		private int _keepAliveDuringTransferInterval = DefaultKeepAliveInterval;

		[XmlAttribute("Path")]
		public override string Path
		{
			get { return _path; }
			set { if (_path != value) { _path = value; RaisePropertyChanged(nameof(Path)); } }
		}

		/// <summary>Whether the control connection is kept alive (NOOP) while a file is sent.</summary>
		[XmlAttribute("KeepAliveDuringTransfer")]
		public bool KeepAliveDuringTransfer
		{
			get { return _keepAliveDuringTransfer; }
			set { if (_keepAliveDuringTransfer != value) { _keepAliveDuringTransfer = value; RaisePropertyChanged(nameof(KeepAliveDuringTransfer)); } }
		}

		/// <summary>Seconds between two keep-alive commands.</summary>
		[XmlAttribute("KeepAliveDuringTransferInterval")]
		[XmlDefaultValue(DefaultKeepAliveInterval)]
		public int KeepAliveDuringTransferInterval
		{
			get { return _keepAliveDuringTransferInterval; }
			set { if (_keepAliveDuringTransferInterval != value) { _keepAliveDuringTransferInterval = value; RaisePropertyChanged(nameof(KeepAliveDuringTransferInterval)); } }
		}
	}
}
