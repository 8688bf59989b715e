/*
 * Builds a job trigger from its stored type id and XML settings string, where type id 1 yields a
 * SQL database restore trigger and any other id throws.
 */
using System;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using DorneDex.Destination.Provider.Data;

namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    public class JobTriggersFactory : JobTriggersFactoryBase
    {
        #region Overrides of JobTriggersFactoryBase

        protected override IJobTrigger DoCreateJobTrigger( IJobInfo jobInfo, long triggerId,
            short triggerTypeId, string triggerSettings, XDataSerializer serializer )
        {
            IJobTrigger iJobTrigger;
            if( triggerTypeId == 1 )
                iJobTrigger = new SqlDatabaseRestoreTrigger( jobInfo );
            else
                throw new InvalidOperationException( string.Format(Strings.Job_TriggerClassNotSpecifiedError1, triggerTypeId) );
            // The id is assigned first, and then the settings string is loaded into the new
            // instance, which is passed by reference.
            iJobTrigger.TriggerId = triggerId;
            serializer.LoadRef( triggerSettings, ref iJobTrigger );
            return iJobTrigger;
        }

        #endregion
    }
}
