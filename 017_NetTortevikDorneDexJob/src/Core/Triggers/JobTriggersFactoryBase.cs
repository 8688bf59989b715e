/*
 * Base class for trigger factories, where both public overloads lead to one abstract method that
 * subclasses implement. The four-argument overload creates its own XDataSerializer, passes it down
 * and disposes it once the trigger is returned or an exception leaves. The five-argument overload
 * uses a serializer supplied by the caller, who keeps ownership of it.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using DorneDex.Destination.Provider.Data;

namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    public abstract class JobTriggersFactoryBase : IJobTriggersFactory
    {
        #region IJobTriggersFactory Members

        public IJobTrigger CreateJobTrigger( IJobInfo jobInfo,
            long triggerId, short triggerTypeId, string triggerSettings )
        {
            using( XDataSerializer serializer = new XDataSerializer( true ) )
                return CreateJobTrigger( jobInfo, triggerId, triggerTypeId, triggerSettings, serializer );
        }

        public IJobTrigger CreateJobTrigger( IJobInfo jobInfo,
            long triggerId, short triggerTypeId, string triggerSettings, XDataSerializer serializer )
            => DoCreateJobTrigger( jobInfo, triggerId, triggerTypeId, triggerSettings, serializer );

        #endregion

        #region Protected methods

        protected abstract IJobTrigger DoCreateJobTrigger( IJobInfo jobInfo, long triggerId,
            short triggerTypeId, string triggerSettings, XDataSerializer serializer );

        #endregion
    }
}
