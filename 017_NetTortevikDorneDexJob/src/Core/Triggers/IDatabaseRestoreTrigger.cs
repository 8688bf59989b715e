/*
 * Database restore trigger settings: databases, backup types, destination and agent ids,
 * connection info, and credentials held both as a nullable id and as an object.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    public interface IDatabaseRestoreTrigger : IJobTrigger
    {
        ICollection<DatabaseMoveInfo> Databases { get; set; }

        ICollection<IDbBackupType> BackupTypes { get; set; }

        int DestinationGlobalId { get; set; }
        int DestinationLocalId { get; set; }
        int AgentId { get; set; }
        IDatabaseConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// Obsolete with its error flag set, so any use of this property is a compile error.
        /// </summary>
        [Obsolete("Always true", true)]
        bool DisconnectApplications { get; set; }
        long? JobCredentialsId { get; set; }
        JobCredentials JobCredentials { get; set; }
    }
}
