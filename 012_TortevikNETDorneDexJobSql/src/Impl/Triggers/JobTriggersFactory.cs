/*
 * Builds one job trigger from a stored type code, id and serialized settings; only code 1 is
 * known, and any other code throws.
 */
using System;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Job.Core.Triggers;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl.Triggers
{
    public class JobTriggersFactory : JobTriggersFactoryBase
    {
        protected override IJobTrigger DoCreateJobTrigger(IJobInfo jobInfo, long triggerId, short triggerTypeId, string triggerSettings, XDataSerializer serializer)
        {
            IJobTrigger trigger;
            switch (triggerTypeId)
            {
                case 1:
                    trigger = new SqlDatabaseRestoreTrigger(jobInfo); break;
                default:
                    // The message carries the unknown code, e.g. 7, to show which stored type had
                    // no trigger class.
                    throw new InvalidOperationException(string.Format(Strings.Job_TriggerClassNotSpecifiedError1, (object)triggerTypeId));
            }
            trigger.TriggerId = triggerId;
            // The trigger is passed by ref, so the method returns whatever object the serializer
            // leaves in it.
            serializer.LoadRef(triggerSettings, ref trigger);
            return trigger;
        }
    }
}
