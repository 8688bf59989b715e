/*
 * Converts profile data received in environment messages into the local agent profile model.
 * ToLocalData on ProfileDataInfo builds a new AgentProfile. Its version, working directory, log
 * entry types and features come from the message. Its monitoring switches and its local-log, local
 * and backup-job collection flags are carried over from the previous profile. The two smaller
 * overloads convert each list element.
 */
using System;
using System.Linq;
using Defs = Net.Tortevik.DorneDex.Defs;
using Defs_Model = Net.Tortevik.DorneDex.Defs.Model;
using Messages_Data = Net.Tortevik.DorneDex.Messages.Data;

namespace Net.Tortevik.DorneDex.Context.Context.Ext
{
    public static class AgentProfileExt
    {
        /// <summary>
        /// oldAgentProfile is dereferenced for each carried-over flag, so it must not be null. A
        /// null list in info gives a null array, not an empty one.
        /// </summary>
        public static Defs_Model.AgentProfile ToLocalData( this Messages_Data.Environment.ProfileDataInfo info
                                                         , Defs_Model.AgentProfile oldAgentProfile
                                                         )
        {
            var res =
                new Defs_Model.AgentProfile
                {
                    Version = info.Version,
                    WorkingDir = info.WorkingDir,
                    LogEntryTypes = info.LogEntryTypes?.Select(x => x.ToLocalData()).ToArray(),
                    Features = info.Features?.Select(x => x.ToLocalData()).ToArray(),
                    
                    IsActiveMonitoring = oldAgentProfile.IsActiveMonitoring,
                    IsActiveMonitoringFolder = oldAgentProfile.IsActiveMonitoringFolder,
                    IsActiveMonitoringConnection = oldAgentProfile.IsActiveMonitoringConnection,
                    KeepLogLocal = oldAgentProfile.KeepLogLocal,
                    IsLocal = oldAgentProfile.IsLocal,
                    CollectDataOnlyForDatabasesFromBackupJobs =
                        oldAgentProfile.CollectDataOnlyForDatabasesFromBackupJobs,
                };

            return res;
        }
        
        /// <summary>
        /// Maps each named message value to the model value of the same name. Any other value, such
        /// as an undefined number cast to the enum, becomes default, which is the model enum's zero
        /// value.
        /// </summary>
        public static Defs_Model.WinEventLogEntryType ToLocalData( this Messages_Data.Environment.WinEventLogEntryType logEntryType )
            => 
            logEntryType switch {
                Messages_Data.Environment.WinEventLogEntryType.Error       => Defs_Model.WinEventLogEntryType.Error      ,
                Messages_Data.Environment.WinEventLogEntryType.Warning     => Defs_Model.WinEventLogEntryType.Warning    ,
                Messages_Data.Environment.WinEventLogEntryType.Information => Defs_Model.WinEventLogEntryType.Information,
                Messages_Data.Environment.WinEventLogEntryType.FailureAudit=> Defs_Model.WinEventLogEntryType.FailureAudit,
                Messages_Data.Environment.WinEventLogEntryType.SuccessAudit=> Defs_Model.WinEventLogEntryType.SuccessAudit,
                _                                                          => default,
            };

        /// <summary>
        /// Builds a new FeatureInfo that holds the feature and algorithm identifiers.
        /// </summary>
        public static Defs_Model.FeatureInfo ToLocalData( this Messages_Data.Environment.FeatureDataInfo info )
            => 
            new Defs_Model.FeatureInfo
            {
                FeatureId = info.FeatureId,
                AlgorithmId = info.AlgorithmId,
            };
    }

}
