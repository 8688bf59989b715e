namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql
{
    using System.Runtime.Serialization;

    using PRINORA.Channel.Contract.DataContract.JobInfo;
    using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Sql;

    /// <summary>
    /// The MS SQL server specific options for the backup.
    /// </summary>
    [DataContract]
    public class SqlBackupOptionsInfo : BaseBackupOptionInfo
    {
      /// <summary>
      /// When true will include a checksum of the backup/verify.
      /// </summary>
      [DataMember]
      public bool EnableCheckSum { get; set; }

      /// <summary>
      /// When true will perform a verify after backup completes.
      /// </summary>
      [DataMember]
      public bool VerifyAfterBackup { get; set; }

      /// <summary>
      /// When true will not break the chain of differential and transaction logs.
      /// </summary>
      [DataMember]
      public bool CopyOnly { get; set; }

      /// <summary>
      /// When true offline databases are ignored.
      /// </summary>
      [DataMember]
      public bool IgnoreOfflineDatabases { get; set; }

      /// <summary>
      /// When true will create a snapshot of the database then backup.
      /// </summary>
      [DataMember]
      public bool CreateSnapshot { get; set; }

      /// <summary>
      /// The options for MS SQL native compression on the backup.
      /// </summary>
      [DataMember]
      public MsSqlNativeCompressionInfo CompressionInfo { get; set; }

      /// <summary>
      /// Gets or sets the broken chain behavior.
      /// </summary>
      [DataMember]
      public BrokenChainBehavior BrokenChainBehavior { get; set; }
    }
}
