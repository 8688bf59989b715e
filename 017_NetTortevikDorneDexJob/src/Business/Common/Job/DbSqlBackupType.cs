/*
 * Wraps a SqlBackupType and converts it to and from the other forms the job code uses:
 * JobBackupType values, one-character codes, numeric object types with a copy-only flag, display
 * names and upper-case variable names. The character code is the common link: the byte constructor
 * goes through GetBackupType to a char and then through the char constructor, and both Equals and
 * == compare ToChar results. CanBackup decides, per server type, which kinds are allowed.
 */
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor; this one leaves BackupType at
    /// default(SqlBackupType).
    /// </summary>
    public class DbSqlBackupType : IDbBackupType
    {
        public DbSqlBackupType() { }

        public DbSqlBackupType(SqlBackupType backupType) :
            this()
        {
            BackupType = backupType;
        }

        public DbSqlBackupType(JobBackupType backupType) :
            this()
        {
            // JobBackupType has no Folder case here; every value not listed becomes None.
            BackupType = backupType switch
            {
                JobBackupType.Full => SqlBackupType.Full,
                JobBackupType.FullCopy => SqlBackupType.FullCopy,
                JobBackupType.Diff => SqlBackupType.Diff,
                JobBackupType.LogTran => SqlBackupType.LogTran,
                JobBackupType.LogTranCopy => SqlBackupType.LogTranCopy,
                JobBackupType.Inc => SqlBackupType.Incremental,
                _ => SqlBackupType.None,
            };
        }

        public DbSqlBackupType(char backupType) :
            this()
        {
            // Upper case marks the copy-only variant, and 'p' is the only way to reach Folder. Any
            // other char, including the 'u' that GetBackupType returns for unknown codes, gives
            // None.
            BackupType = backupType switch
            {
                'f' => SqlBackupType.Full,
                'F' => SqlBackupType.FullCopy,
                'd' => SqlBackupType.Diff,
                'l' => SqlBackupType.LogTran,
                'L' => SqlBackupType.LogTranCopy,
                'p' => SqlBackupType.Folder,
                'i' => SqlBackupType.Incremental,
                _ => SqlBackupType.None,
            };
        }

        /// <summary>
        /// Example: objectType 3 with isCopyOnly true gives 'L', hence LogTranCopy; objectType 2
        /// ignores the flag and gives Diff.
        /// </summary>
        public DbSqlBackupType(byte objectType, bool isCopyOnly) :
            this(GetBackupType(objectType, isCopyOnly))
        { }

        private static char GetBackupType(byte objectType, bool isCopyOnly)
        {
            switch (objectType)
            {
                case 1: //Full
                    return isCopyOnly
                        ? 'F'
                        : 'f';
                case 2: //Diff
                    return 'd';
                case 3: //Log
                    return isCopyOnly
                        ? 'L'
                        : 'l';
                case 4: //Folder
                    return 'p';
                // Codes 7 and 6 give the copy-only chars whatever isCopyOnly says.
                case 7:
                    return 'L';
                case 6:
                    return 'F';
                case 5: //Inc
                    return 'i';
                default:
                    return 'u';
            }
        }

        [XmlAttribute("BackupType")]
        public SqlBackupType BackupType { get; set; }

        public char ToChar()
        {
            return ToChar(BackupType);
        }

        /// <summary>
        /// Folder and None both become 'u', so new DbSqlBackupType('p').ToChar() returns 'u', not
        /// 'p'.
        /// </summary>
        public static char ToChar(SqlBackupType backupType)
        {
            return backupType switch
            {
                SqlBackupType.Full => 'f',
                SqlBackupType.FullCopy => 'F',
                SqlBackupType.Diff => 'd',
                SqlBackupType.LogTran => 'l',
                SqlBackupType.LogTranCopy => 'L',
                SqlBackupType.Incremental => 'i',
                _ => 'u',
            };
        }

        /// <summary>
        /// The copy-only distinction is lost: FullCopy gives 1, and passing 1 back into the byte
        /// constructor yields FullCopy only when isCopyOnly is true. Folder gives 0 here, although
        /// GetBackupType reads 4 as Folder.
        /// </summary>
        public byte ObjectType => BackupType switch
        {
            SqlBackupType.Full or SqlBackupType.FullCopy => 0x01,
            SqlBackupType.Diff => 0x02,
            SqlBackupType.LogTran or SqlBackupType.LogTranCopy => 0x03,
            SqlBackupType.Incremental => 0x05,
            _ => 0x00,
        };

        public string Name => GetName(BackupType);

        /// <summary>
        /// Folder and None have no display name and give an empty string.
        /// </summary>
        public static string GetName(SqlBackupType backupType)
        {
            return backupType switch
            {
                SqlBackupType.Full => "Full",
                SqlBackupType.FullCopy => "Full Copy",
                SqlBackupType.Diff => "Differential",
                SqlBackupType.LogTran => "Transaction Log",
                SqlBackupType.LogTranCopy => "Transaction Log Copy",
                SqlBackupType.Incremental => "Incremental",
                _ => string.Empty,
            };
        }

        public string VarName
        {
            get
            {
                return BackupType switch
                {
                    SqlBackupType.Full => "FULL",
                    SqlBackupType.FullCopy => "FULL_COPY",
                    SqlBackupType.Diff => "DIFF",
                    SqlBackupType.LogTran => "TRAN_LOG",
                    SqlBackupType.LogTranCopy => "TRAN_LOG_COPY",
                    SqlBackupType.Incremental => "INC",
                    _ => string.Empty,
                };
            }
        }

        public bool IsForAllDatabases
        {
            get { return BackupType == SqlBackupType.Incremental; }
        }

        /// <summary>
        /// Full and FullCopy are allowed on any server, and Incremental only on MySqlServer. Every
        /// other type is allowed only on the four SQL Server kinds, so Diff on MySqlServer gives
        /// false.
        /// </summary>
        public bool CanBackup(ServerType serverType)
        {
            return BackupType switch
            {
                SqlBackupType.Full or SqlBackupType.FullCopy => true,
                SqlBackupType.Incremental => serverType == ServerType.MySqlServer,
                _ => serverType is ServerType.LocalSqlServer or ServerType.AzureSqlServer or ServerType.RemoteSqlServer or ServerType.AmazonRdsSqlServer,
            };
        }

        public override string ToString()
        {
            return BackupType.ToString();
        }

        #region Equals / GetHashCode

        /// <summary>
        /// Accepts any IDbBackupType and compares chars, so Folder and None are equal here because
        /// both map to 'u'.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is IDbBackupType type && ToChar().Equals(type.ToChar());
        }

        /// <summary>
        /// Compares enum values directly, so unlike the public Equals, Folder and None differ here.
        /// </summary>
        protected bool Equals(DbSqlBackupType other)
        {
            return BackupType == other.BackupType;
        }

        public override int GetHashCode()
        {
            return (byte)BackupType;
        }

        /// <summary>
        /// Two nulls are equal, and one null is unequal to anything; otherwise the chars are
        /// compared, as in Equals.
        /// </summary>
        public static bool operator ==(DbSqlBackupType x1, DbSqlBackupType x2)
        {
            if (ReferenceEquals(x1, x2))
            {
                return true;
            }

            if (x1 is null || x2 is null)
            {
                return false;
            }

            return x1.ToChar().Equals(x2.ToChar());
        }

        public static bool operator !=(DbSqlBackupType x1, DbSqlBackupType x2)
        {
            return !(x1 == x2);
        }

        #endregion
    }
}
