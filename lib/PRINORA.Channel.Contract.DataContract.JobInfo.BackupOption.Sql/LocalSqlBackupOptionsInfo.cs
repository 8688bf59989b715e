using System.Runtime.Serialization;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using ServiceBrokenChainBehavior = Tortevik.NET.DorneDex.Job.Sql.Business.BackupBrokenChain.BrokenChainBehavior;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
	/// <summary>
	/// The options of a native SQL Server backup: copy-only, checksum, verify, skipping offline
	/// databases, the server's own compression, what to do on a broken log chain, and the block,
	/// transfer and buffer sizes.
	/// </summary>
	[DataContract]
	public class LocalSqlBackupOptionsInfo : BaseBackupOptionsInfo
	{
		[DataMember]
		public bool CopyOnly { get; set; }

		[DataMember]
		public bool EnableCheckSum { get; set; }

		[DataMember]
		public bool VerifyAfterBackup { get; set; }

		[DataMember]
		public bool IgnoreOfflineDatabases { get; set; }

		[DataMember]
		public NativeBackupCompression CompressionInfo { get; set; }

		[DataMember]
		public ServiceBrokenChainBehavior BrokenChainBehavior { get; set; }

		[DataMember]
		public BlockSize BlockSize { get; set; }

		[DataMember]
		public MaxTransferSize MaxTransferSize { get; set; }

		[DataMember]
		public bool EnableBufferCount { get; set; }

		[DataMember]
		public int BufferCount { get; set; }
	}
}
