/*
 * Builds a trigger from its job info, trigger id, type id and settings string; the second overload
 * also takes an XDataSerializer.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using DorneDex.Destination.Provider.Data;

namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    public interface IJobTriggersFactory
    {
        IJobTrigger CreateJobTrigger(IJobInfo jobInfo, long triggerId, short triggerTypeId, string triggerSettings);
        IJobTrigger CreateJobTrigger(IJobInfo jobInfo, long triggerId, short triggerTypeId, string triggerSettings, XDataSerializer serializer);
    }
}
