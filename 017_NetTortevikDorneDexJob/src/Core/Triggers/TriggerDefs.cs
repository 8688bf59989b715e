/*
 * Trigger type id constants; the database restore type id is 1.
 */
namespace Net.Tortevik.DorneDex.Job.Core.Triggers
{
    public static class TriggerDefs
    {
        public const short RestoreDatabaseTriggerTypeId = 1;
    }
}
