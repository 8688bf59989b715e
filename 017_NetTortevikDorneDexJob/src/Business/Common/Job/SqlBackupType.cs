/*
 * Backup kinds as byte codes. Every member except None carries one or more StringValue text forms,
 * so one kind can have several spellings.
 */
using DorneDex.Data.Common.Meta;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public enum SqlBackupType : byte
    {
        None = 0,
        [StringValue("Full")] Full = 1,
        [StringValue("Diff"), StringValue("Differential")] Diff = 2,
        /// <summary>
        /// LogTran has four spellings, among them the reversed word orders.
        /// </summary>
        [StringValue("TranLog"), StringValue("TransactionLog"), StringValue("LogTran"), StringValue("LogTransaction")] LogTran = 3,
        [StringValue("FullCopy"), StringValue("FullCopyOnly")] FullCopy = 4,
        /// <summary>
        /// LogTranCopy has six spellings, the most of any member here.
        /// </summary>
        [StringValue("TranLogCopy"), StringValue("TransactionLogCopy"), StringValue("TransactionLogCopyOnly"), StringValue("LogTranCopy"),
            StringValue("LogTransactionCopy"), StringValue("LogTransactionCopyOnly")]
        LogTranCopy = 5,
        [StringValue("Folder")] Folder = 6,
        [StringValue("Inc"), StringValue("Incremental")] Incremental = 7
    }
}
