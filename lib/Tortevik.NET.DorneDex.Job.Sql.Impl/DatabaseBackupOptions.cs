using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
	/// <summary>
	/// The options of a native SQL Server backup (BACKUP ... WITH, see SqlServerHelper.BuildBackupBatch),
	/// kept as XML attributes of the job's settings: copy-only, checksum, verify after backup, the
	/// server's own compression, what to do when another tool broke the backup chain, and the
	/// block, transfer and buffer sizes.
	/// </summary>
	public class DatabaseBackupOptions : IDatabaseBackupOptions
	{
		public const int DefaultBufferCount = 50;

		private bool? _copyOnly;
		private bool _enableCheckSum;
		private bool _verifyAfterBackup;
		private NativeBackupCompression _nativeBackupCompression;
		private BrokenChainBehavior _brokenChainBehavior;
		private BlockSize _blockSize;
		private MaxTransferSize _maxTransferSize;
		private bool _enableBufferCount;
		private int _bufferCount = DefaultBufferCount;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Every backup COPY_ONLY (outside the server's backup chain); null: not set.</summary>
		[XmlIgnore]
		public bool? CopyOnly { get => _copyOnly; set => Set(ref _copyOnly, value); }

		[XmlAttribute("CopyOnly")]
		public bool CopyOnlyValue { get => _copyOnly.GetValueOrDefault(); set => CopyOnly = value; }

		[XmlAttribute("EnableCheckSum")]
		public bool EnableCheckSum { get => _enableCheckSum; set => Set(ref _enableCheckSum, value); }

		[XmlAttribute("VerifyAfterBackup")]
		public bool VerifyAfterBackup { get => _verifyAfterBackup; set => Set(ref _verifyAfterBackup, value); }

		/// <summary>The job verifies each backup file (RESTORE VERIFYONLY) when VerifyAfterBackup is set.</summary>
		public bool VerifyBackupFile => VerifyAfterBackup;

		[XmlAttribute("NativeBackupCompression")]
		public NativeBackupCompression NativeBackupCompression { get => _nativeBackupCompression; set => Set(ref _nativeBackupCompression, value); }

		[XmlAttribute("BrokenChainBehavior")]
		public BrokenChainBehavior BrokenChainBehavior { get => _brokenChainBehavior; set => Set(ref _brokenChainBehavior, value); }

		[XmlAttribute("BlockSize")]
		public BlockSize BlockSize { get => _blockSize; set => Set(ref _blockSize, value); }

		[XmlAttribute("MaxTransferSize")]
		public MaxTransferSize MaxTransferSize { get => _maxTransferSize; set => Set(ref _maxTransferSize, value); }

		[XmlAttribute("EnableBufferCount")]
		public bool EnableBufferCount { get => _enableBufferCount; set => Set(ref _enableBufferCount, value); }

		[XmlAttribute("BufferCount")]
		public int BufferCount { get => _bufferCount; set => Set(ref _bufferCount, value); }

		private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return;
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
