/*
 * Translates job, destination and trigger records in two steps. ToServiceData turns web transit
 * objects into service data objects, and SyncOfLocalDb then rewrites the ids inside those objects
 * to match rows in the local database. Each SyncOfLocalDb comes in two forms: one takes a
 * ServiceContext, opens a ContextDatabaseHandler on its Handler and disposes it when done, and the
 * other takes an already open handler so several lookups can share it. The handler forms change
 * the object they are given and return that same object, so they can be chained after
 * ToServiceData. Each id is seeded from its global value before the lookup and is replaced only
 * when a matching local row is found.
 */
using System.Linq;

using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Messages.Data.Job.Transit;

using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Handling.Ext
    {
    public static partial class SyncToGlobalDb
        {
        #region JobDestinationWebDataInfo

        /// <summary>
        /// Returns a new object and leaves the web object as it was. The web destination id goes in
        /// as the second constructor argument, with 0 as the first, and this is the pattern most
        /// conversions below follow.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Messages.Data.Job.JobDestinationDataInfo ToServiceData(this global::Net.Tortevik.DorneDex.Messages.Data.Job.Transit.JobDestinationWebDataInfo jobDestinationWebDataInfo)
            {
            return new JobDestinationDataInfo
                {
                DestinationId = new DestinationId(0, jobDestinationWebDataInfo.DestinationId),
                Configuration = jobDestinationWebDataInfo.Configuration,
                Ord = jobDestinationWebDataInfo.Ord
                };
            }

        /// <summary>
        /// The name, type, settings, access info and version are copied straight across, and only
        /// the id is wrapped, in the same two-argument DestinationId form.
        /// </summary>
        public static DestinationDataInfo ToServiceData(this DestinationWebDataInfo destinationWebDataInfo)
            {
            return new DestinationDataInfo
                {
                DestinationId = new DestinationId(0, destinationWebDataInfo.DestinationId),
                DestinationName = destinationWebDataInfo.DestinationName,
                DestinationType = destinationWebDataInfo.DestinationType,
                DestinationSettings = destinationWebDataInfo.DestinationSettings,
                AccessInfo = destinationWebDataInfo.AccessInfo,
                DestinationVersion = destinationWebDataInfo.DestinationVersion
                };
            }

        /// <summary>
        /// The nested destination info is always converted through the overload above, while a null
        /// JobDestinationInfo stays null instead of being converted. Parameters and message type
        /// pass through unchanged.
        /// </summary>
        public static DestinationTestDataInfo ToServiceData(this DestinationTestWebDataInfo dtdi)
            {
            return new DestinationTestDataInfo
                   {
                       Parameters = dtdi.Parameters,
                       DestinationInfo = ToServiceData(dtdi.DestinationInfo),
                       JobDestinationInfo = dtdi.JobDestinationInfo != null ? ToServiceData(dtdi.JobDestinationInfo) : null,
                       MessageType = dtdi.MessageType
                   };
            }

        /// <summary>
        /// Only the id and name are carried over; this is the shape the generic SyncOfLocalDb
        /// overload below works on.
        /// </summary>
        public static DestinationShortDataInfo ToServiceData(this DestinationShortWebDataInfo destinationWebDataInfo)
            {
            return new DestinationShortDataInfo
                {
                DestinationId = new DestinationId(0, destinationWebDataInfo.DestinationId),
                DestinationName = destinationWebDataInfo.DestinationName
                };
            }

        #endregion

        #region JobTriggerWebDataInfo

        /// <summary>
        /// Unlike the other conversions, JobId here is built with the single-argument constructor
        /// from the web job id. The trigger id, type, settings and order are copied as they are.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Messages.Data.Job.JobTriggerDataInfo ToServiceData(this global::Net.Tortevik.DorneDex.Messages.Data.Job.Transit.JobTriggerWebDataInfo jobWebDataInfo)
            {
            return new JobTriggerDataInfo
                {
                JobId = new JobId(jobWebDataInfo.JobId),
                TriggerSettings = jobWebDataInfo.TriggerSettings,
                TriggerId = jobWebDataInfo.TriggerId,
                TriggerTypeId = jobWebDataInfo.TriggerTypeId,
                 Ord = jobWebDataInfo.Ord
                };
            }

        #endregion

        #region JobWebDataInfo

        public static JobDataInfo ToServiceData(this JobWebDataInfo jobWebDataInfo)
            {
            global::Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType jobType;
            // ExtractJobInfo fills jobType through its out parameter from the raw JobInfo. That
            // value is then stored as a byte in JobType, while JobInfo itself is copied unchanged.
            ExtractJobInfo(jobWebDataInfo.JobInfo, out jobType);

            // Each nested collection is converted element by element with its matching overload
            // and materialised into an array, so a null collection makes Select throw
            // ArgumentNullException. A missing credentials id stays null, and a present one is
            // wrapped with 0 as the first argument.
            return new JobDataInfo
                {
                JobId = new JobId(0, jobWebDataInfo.JobId),
                JobDestinations = jobWebDataInfo.JobDestinations.Select(y => y.ToServiceData()).ToArray(),
                Destinations = jobWebDataInfo.Destinations.Select(y => y.ToServiceData()).ToArray(),
                JobTriggers = jobWebDataInfo.JobTriggers.Select(y => y.ToServiceData()).ToArray(),
                MessageType = jobWebDataInfo.MessageType,
                IsScheduled = jobWebDataInfo.IsScheduled,
                JobInfo = jobWebDataInfo.JobInfo,
                JobType = (byte)jobType,
                JobName = jobWebDataInfo.JobName,
                JobVersion = jobWebDataInfo.JobVersion,
                ScheduleInfo = jobWebDataInfo.ScheduleInfo,
                JobCredentialsId = (jobWebDataInfo.JobCredentialsId != null ? new JobCredentialsId(0, jobWebDataInfo.JobCredentialsId.Value) : null)
                };
            }

        public static JobShortDataInfo ToServiceData(this JobShortWebDataInfo jobShortDataInfo)
            {
            var result = new JobShortDataInfo
                {
                JobId = new JobId(0, jobShortDataInfo.JobId),
                MessageType = jobShortDataInfo.MessageType,
                JobName = jobShortDataInfo.JobName
                };
            // The credentials id is set only when the web object has one; otherwise the property
            // keeps whatever the new object starts with.
            if (jobShortDataInfo.JobCredentialsId != null)
                {
                result.JobCredentialsId = new JobCredentialsId(0, jobShortDataInfo.JobCredentialsId.Value);
                }
            return result;
            }

        #endregion

        #region JobRunWebDataInfo

        /// <summary>
        /// The backup type and the database selection fields pass through unchanged, and the
        /// credentials id follows the same only-when-present rule as the short job conversion.
        /// </summary>
        public static JobRunDataInfo ToServiceData(this JobRunWebDataInfo jobRunDataInfo)
            {
            var result = new JobRunDataInfo
                {
                JobName = jobRunDataInfo.JobName,
                JobId = new JobId(0, jobRunDataInfo.JobId),
                MessageType = jobRunDataInfo.MessageType,
                BackupType = jobRunDataInfo.BackupType,
                SpecifiedDatabases = jobRunDataInfo.SpecifiedDatabases,
                SpecifiedDatabasesOnly = jobRunDataInfo.SpecifiedDatabasesOnly
                };
            if (jobRunDataInfo.JobCredentialsId != null)
                {
                result.JobCredentialsId = new JobCredentialsId(0, jobRunDataInfo.JobCredentialsId.Value);
                }
            return result;
            }

        #endregion

        #region from global to local database

        /// <summary>
        /// Opens its own handler for this single lookup and disposes it once the handler overload
        /// returns.
        /// </summary>
        public static JobShortDataInfo SyncOfLocalDb(this JobShortDataInfo jobData, ServiceContext context)
            {
            using (var handler = new global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler(context.Handler))
                {
                return jobData.SyncOfLocalDb(handler);
                }
            }

        public static JobShortDataInfo SyncOfLocalDb(this JobShortDataInfo jobData, global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler handler)
            {
            // The lookup key starts as the global id, so LoadJobShortInfo is queried with LocalId
            // equal to GlobalId; for example, GlobalId 42 gives LocalId 42 before the call.
            jobData.JobId.LocalId = jobData.JobId.GlobalId;
            var job = handler.Jobs.LoadJobShortInfo(jobData.JobId);
            // When no local job exists yet, the server type comes from the job's credentials
            // record and falls back to the type's default when that record is missing.
            if (job == null)
                {
                var jobCredentialsShortInfo = handler.ClientContent.LoadJobCredentialsShort(jobData.JobCredentialsId);

                jobData.ServerType = jobCredentialsShortInfo?.ServerType ?? default;
                }
            else
                {
                // When the job is known, its local id is adopted; for example, the seeded 42
                // becomes 7 if the stored row's Id.LocalId is 7. Its server type is taken too, or
                // the default when that is null.
                jobData.JobId.LocalId = job.Id.LocalId;
                jobData.ServerType = job.ServerType ?? default;
                }
            return jobData;
            }

        /// <summary>
        /// One handler serves every lookup for the job and its children. The cast routes the job
        /// through the JobShortDataInfo overload for its id and server type, and then destinations,
        /// job destinations and triggers are each synced in place in that order.
        /// </summary>
        public static JobDataInfo SyncOfLocalDb(this JobDataInfo jobData, ServiceContext context)
            {
            using (var handler = new global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler(context.Handler))
                {
                ((JobShortDataInfo)jobData).SyncOfLocalDb(handler);
                // Iterating a null collection here throws NullReferenceException, so all three
                // arrays must be set, as ToServiceData does.
                foreach (var destinationData in jobData.Destinations)
                    {
                    destinationData.SyncOfLocalDb(handler);
                    }

                foreach (var jobDestinationData in jobData.JobDestinations)
                    {
                    jobDestinationData.SyncOfLocalDb(handler);
                    }

                foreach (var jobTrigerData in jobData.JobTriggers)
                    {
                    jobTrigerData.SyncOfLocalDb(handler);
                    }
                }
            return jobData;
            }

        #region DestinationShortDataInfo

        /// <summary>
        /// Because the method is generic, any DestinationShortDataInfo subtype comes back with its
        /// own static type, so callers keep access to its fuller fields.
        /// </summary>
        public static T SyncOfLocalDb<T>(this T destinationData, ServiceContext context)
            where T : DestinationShortDataInfo
            {
            using (var handler = new global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler(context.Handler))
                {
                return destinationData.SyncOfLocalDb(handler);
                }
            }

        public static T SyncOfLocalDb<T>(this T destinationData, global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler handler) where T : DestinationShortDataInfo
            {
            // LocalId is seeded from GlobalId so the lookup finds the row whose local id equals
            // the global one. When no row is found, the seeded id is what the caller keeps.
            destinationData.DestinationId.LocalId = destinationData.DestinationId.GlobalId;
            var destinationShortInfo = handler.Destinations.GetDestinationShortInfo(destinationData.DestinationId.LocalId, true);
            if (destinationShortInfo != null)
                {
                // The whole DestinationId is replaced by the stored one, not just its LocalId, so
                // both parts then come from the local row.
                destinationData.DestinationId = destinationShortInfo.DestinationId;
                }
            return destinationData;
            }

        #endregion

        #region JobDestinationDataInfo

        public static JobDestinationDataInfo SyncOfLocalDb(this JobDestinationDataInfo jobDestinationData, ServiceContext context)
            {
            using (var handler = new global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler(context.Handler))
                {
                return jobDestinationData.SyncOfLocalDb(handler);
                }
            }

        public static JobDestinationDataInfo SyncOfLocalDb(this JobDestinationDataInfo jobDestinationData, global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler handler)
            {
            // Follows the same steps as the DestinationShortDataInfo overload, applied to the
            // destination id held by a job-destination link.
            jobDestinationData.DestinationId.LocalId = jobDestinationData.DestinationId.GlobalId;
            var destinationShortInfo = handler.Destinations.GetDestinationShortInfo(jobDestinationData.DestinationId.LocalId, true);
            if (destinationShortInfo != null)
                {
                jobDestinationData.DestinationId = destinationShortInfo.DestinationId;
                }
            return jobDestinationData;
            }

        #endregion

        #region JobTriggerDataInfo

        public static JobTriggerDataInfo SyncOfLocalDb(this JobTriggerDataInfo jobTrigerData, ServiceContext context)
            {
            using (var handler = new global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler(context.Handler))
                {
                return jobTrigerData.SyncOfLocalDb(handler);
                }
            }

        public static JobTriggerDataInfo SyncOfLocalDb(this JobTriggerDataInfo jobTrigerData, global::Net.Tortevik.DorneDex.Context.Context.Data.ContextDatabaseHandler handler)
            {
            // The trigger's job id is seeded in the same way as for jobs, and the owning job's
            // full Id replaces it only when that job exists locally.
            jobTrigerData.JobId.LocalId = jobTrigerData.JobId.GlobalId;
            var job = handler.Jobs.LoadJobShortInfo(jobTrigerData.JobId);
            if (job != null)
                {
                jobTrigerData.JobId = job.Id;
                }
            return jobTrigerData;
            }

        #endregion

        #endregion

        }
    }
