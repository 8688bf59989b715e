/*
 * Converts jobs, destination configurations, job destination settings and triggers to and from
 * their stored data records. The to-data methods copy plain fields into the record and serialize
 * the object itself. Overloads that take a bool create their own XDataSerializer and dispose it;
 * overloads that take a serializer let one instance be shared across a whole job. Loading runs in
 * reverse: it reads destinations first, matches job destinations to them by id, then rebuilds
 * triggers. It loads the serialized job body last.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core.Triggers;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Client.Resources.Data;


namespace Net.Tortevik.DorneDex.Job.Ext
{
    public static class JobInfoExt
    {
        #region To data

        /// <summary>
        /// The bool goes straight to the constructor of a serializer that lives only for this call.
        /// </summary>
        public static JobDataInfo ToDataInfo(this IJobInfo jobInfo, JobCredentialsId jobCredentialsId, bool encryptProtectedProperties)
        {
            using (var serializer = new XDataSerializer(encryptProtectedProperties))
            {
                return jobInfo.ToDataInfo(jobCredentialsId, serializer);
            }
        }

        /// <summary>
        /// Every nested conversion reuses the serializer passed in. A null ServiceVersion is stored
        /// as an empty string, which Version.TryParse turns back into null on load. Each job
        /// destination record stores its configuration's Id, and the load matches on that id, not
        /// on array position.
        /// </summary>
        public static JobDataInfo ToDataInfo(this IJobInfo jobInfo, JobCredentialsId jobCredentialsId, XDataSerializer serializer)
        {
            var dataInfo = new JobDataInfo
            {
                JobId = jobInfo.Id,
                JobCredentialsId = jobCredentialsId,
                IsScheduled = jobInfo.ScheduleInfo.Enabled,
                JobName = jobInfo.Name,
                JobType = (byte)jobInfo.JobType,
                JobVersion = jobInfo.Version,
                ServiceVersion = jobInfo.ServiceVersion?.ToString() ?? string.Empty,
                JobInfo = serializer.Serialize<IJobInfo>(jobInfo),
                ScheduleInfo = serializer.Serialize<IScheduleInfo>(jobInfo.ScheduleInfo),
                Destinations = jobInfo.Destinations.Select(x => x.Configuration.ToDataInfo(serializer)).ToArray(),
                JobDestinations = jobInfo.Destinations.Select(x => x.JobDestinationInfo.ToDataInfo(x.Configuration.Id, serializer)).ToArray(),
                JobTriggers = jobInfo.JobTriggers.Select(x => x.ToDataInfo(serializer)).ToArray()
            };
            return dataInfo;

        }

        public static DestinationDataInfo ToDataInfo(this IConfiguration config, bool encryptProtectedProperties)
        {
            using (var serializer = new XDataSerializer(encryptProtectedProperties))
            {
                return config.ToDataInfo(serializer);
            }
        }

        public static DestinationDataInfo ToDataInfo(this IConfiguration config, XDataSerializer serializer)
        {
            var dataInfo = new DestinationDataInfo
            {
                DestinationId = config.Id,
                DestinationName = config.Name,
                DestinationVersion = config.Version,
                DestinationType = config.DestinationTypeId,
                DestinationSettings = serializer.Serialize<IConfiguration>(config),
                AccessInfo = serializer.Serialize<IDestinationAccessInfo>(config.AccessInfo)
            };
            return dataInfo;
        }

        public static JobDestinationDataInfo ToDataInfo(this IJobDestinationInfo destinationInfo, DestinationId destinationId, bool encryptProtectedProperties)
        {
            using (var serializer = new XDataSerializer(encryptProtectedProperties))
            {
                return destinationInfo.ToDataInfo(destinationId, serializer);
            }
        }

        /// <summary>
        /// Reached through the public bool overload and the job conversion above, which supplies
        /// the shared serializer; Ord is narrowed to a byte.
        /// </summary>
        private static JobDestinationDataInfo ToDataInfo(this IJobDestinationInfo destinationInfo, DestinationId destinationId, XDataSerializer serializer)
        {
            var dataInfo = new JobDestinationDataInfo
            {
                Configuration = serializer.Serialize<IJobDestinationInfo>(destinationInfo),
                DestinationId = destinationId,
                Ord = (byte)destinationInfo.Ord
            };
            return dataInfo;
        }

        /// <summary>
        /// Unlike the other bool-free paths, this overload always creates its serializer with true.
        /// </summary>
        public static JobTriggerDataInfo ToDataInfo(this IJobTrigger jobTrigger)
        {
            using (var serializer = new XDataSerializer(true))
            {
                return jobTrigger.ToDataInfo(serializer);
            }
        }

        public static JobTriggerDataInfo ToDataInfo(this IJobTrigger jobTrigger, XDataSerializer serializer)
        {
            var dataInfo = new JobTriggerDataInfo
            {
                TriggerId = jobTrigger.TriggerId,
                JobId = jobTrigger.JobInfo.Id,
                TriggerTypeId = jobTrigger.TriggerTypeId,
                TriggerSettings = serializer.Serialize<IJobTrigger>(jobTrigger),
                Ord = jobTrigger.Ord
            };
            return dataInfo;
        }

        #endregion

        #region From data

        /// <summary>
        /// The caller's factory decides the concrete job type. T is the concrete schedule type that
        /// the ScheduleInfo text is loaded as.
        /// </summary>
        public static IJobInfo ToJobInfo<T>(this JobDataInfo dataInfo, Func<IJobInfo> createJobInfo, bool encrypted) where T : IScheduleInfo
        {
            var item = createJobInfo();
            dataInfo.LoadJobInfo<T>(item, encrypted);
            return item;
        }

        public static IJobInfo ToJobInfo<T>(this JobDataInfo dataInfo, Func<IJobInfo> createJobInfo, XDataSerializer serializer) where T : IScheduleInfo
        {
            var item = createJobInfo();
            dataInfo.LoadJobInfo<T>(item, serializer);
            return item;
        }

        /// <summary>
        /// Loading errors are returned in error instead of thrown, and the job comes back holding
        /// whatever fields were set before the failure. Exceptions from createJobInfo itself are
        /// outside the try and still propagate.
        /// </summary>
        public static IJobInfo ToJobInfo<T>(this JobDataInfo dataInfo, Func<IJobInfo> createJobInfo, out Exception error, bool encrypted) where T : IScheduleInfo
        {
            var item = createJobInfo();
            try
            {
                dataInfo.LoadJobInfo<T>(item, encrypted);
                error = null;
            }
            catch (Exception ex)
            {
                error = ex;
            }
            return item;
        }

        private static void LoadJobInfo<T>(this JobDataInfo dataInfo, IJobInfo jobInfo, bool encrypted) where T : IScheduleInfo
        {
            using (var serializer = new XDataSerializer(encrypted))
            {
                dataInfo.LoadJobInfo<T>(jobInfo, serializer);
            }
        }

        private static void LoadJobInfo<T>(this JobDataInfo dataInfo, IJobInfo jobInfo, XDataSerializer serializer) where T : IScheduleInfo
        {
            jobInfo.Id = dataInfo.JobId;
            // A null or empty Oid becomes Guid.Empty; any other text must parse as a Guid or
            // Guid.Parse throws.
            jobInfo.Oid = string.IsNullOrEmpty(dataInfo.Oid) ? Guid.Empty : Guid.Parse(dataInfo.Oid);
            jobInfo.Name = dataInfo.JobName;
            jobInfo.Version = dataInfo.JobVersion;
            jobInfo.ScheduleInfo = (IScheduleInfo)serializer.Load<T>(dataInfo.ScheduleInfo);
            // Set after loading, so the record's IsScheduled value overrides whatever Enabled the
            // serialized schedule held.
            jobInfo.ScheduleInfo.Enabled = dataInfo.IsScheduled;
            // An empty or unparsable value, such as the empty string written for a missing
            // version, yields null rather than an error.
            jobInfo.ServiceVersion = Version.TryParse(dataInfo.ServiceVersion, out var v) ? v : null;

            // When the record has no Destinations array, the null-conditional chain leaves configs
            // null. Every job destination then gets a null Configuration.
            var configs = dataInfo.Destinations
                ?.Select(x => serializer.ReadDestination(x.DestinationType, x.DestinationId, x.DestinationName, x.DestinationVersion, x.DestinationSettings, x.AccessInfo))
                .ToArray();

            // One entry is produced per job destination record, even when no configuration
            // matches. The result's length therefore equals JobDestinations.Length, and unmatched
            // entries hold null Configuration and JobDestinationInfo.
            jobInfo.Destinations = dataInfo.JobDestinations.Select(info =>
            {
                // If several configurations share the id, the first one wins.
                var destination = configs?.FirstOrDefault(x => Equals(x.Id, info.DestinationId));
                var data = new JobDestinationData
                {
                    Configuration = destination,
                    JobDestinationInfo = destination != null ? serializer.LoadDestinationDataInfo(destination.DestinationTypeId, info.Configuration) : null
                };
                // Ord comes from the record's own column and replaces any value inside the
                // serialized settings.
                if (data.JobDestinationInfo != null)
                    data.JobDestinationInfo.Ord = info.Ord;

                if (destination != null)
                    destination.InitializeDestination += (sender, args) => args.Destination.JobDestinationInfo = data.JobDestinationInfo;
                return data;
            }).ToArray();

            // With a null or empty trigger list, JobTriggers is left as the freshly created job
            // had it.
            if (dataInfo.JobTriggers != null && dataInfo.JobTriggers.Length > 0)
            {
                var triggersFactory = jobInfo.CreateJobTriggersFactory();
                var ji = jobInfo;
                var s = serializer;
                // The ObservableCollection constructor enumerates the Select immediately. Every
                // trigger is therefore created here, before the job body below is loaded, and each
                // one's Ord is taken from its record.
                jobInfo.JobTriggers = new ObservableCollection<IJobTrigger>(dataInfo.JobTriggers.Select(p =>
                {
                    var trigger = triggersFactory.CreateJobTrigger(ji, p.TriggerId, p.TriggerTypeId, p.TriggerSettings, s);
                    trigger.Ord = p.Ord;
                    return trigger;
                }));
            }

            // Loaded last, into the instance that already holds the values set above; a null or
            // empty JobInfo string skips this step.
            if (!string.IsNullOrEmpty(dataInfo.JobInfo))
                serializer.LoadRef(dataInfo.JobInfo, ref jobInfo);
        }

        /// <summary>
        /// The serializer is disposed before the handler is attached. The handler only holds the
        /// already-built jobDestinationInfo, and a null value attaches no handler at all.
        /// </summary>
        public static IConfiguration ToConfiguration(this DestinationDataInfo dataInfo, IJobDestinationInfo jobDestinationInfo, bool encrypted)
        {
            IConfiguration configuration;
            using (var serializer = new XDataSerializer(encrypted))
            {
                configuration = serializer.ReadDestination(dataInfo.DestinationType, dataInfo.DestinationId, dataInfo.DestinationName, dataInfo.DestinationVersion, dataInfo.DestinationSettings, dataInfo.AccessInfo);
            }
            if (jobDestinationInfo != null)
                configuration.InitializeDestination += (sender, args) => args.Destination.JobDestinationInfo = jobDestinationInfo;
            return configuration;
        }

        /// <summary>
        /// Passes an empty string, which the string overload treats as no job destination settings,
        /// so no handler is attached.
        /// </summary>
        public static IConfiguration ToConfiguration(this DestinationDataInfo dataInfo, bool encrypted)
        {
            return dataInfo.ToConfiguration(string.Empty, encrypted);
        }

        public static IConfiguration ToConfiguration(this DestinationDataInfo dataInfo, XDataSerializer serializer)
        {
            return dataInfo.ToConfiguration(string.Empty, serializer);
        }

        public static IConfiguration ToConfiguration(this DestinationDataInfo dataInfo, string jobDestinationInfo, bool encrypted)
        {
            using (var serializer = new XDataSerializer(encrypted))
            {
                return dataInfo.ToConfiguration(jobDestinationInfo, serializer);
            }
        }

        /// <summary>
        /// Unlike the IJobDestinationInfo overload, the settings text is parsed once, right here,
        /// with the record's destination type. That single object is then handed to every
        /// destination this configuration later creates.
        /// </summary>
        public static IConfiguration ToConfiguration(this DestinationDataInfo dataInfo, string jobDestinationInfo, XDataSerializer serializer)
        {

            var configuration = serializer.ReadDestination(dataInfo.DestinationType, dataInfo.DestinationId, dataInfo.DestinationName, dataInfo.DestinationVersion, dataInfo.DestinationSettings, dataInfo.AccessInfo);
            if (!string.IsNullOrEmpty(jobDestinationInfo))
            {
                var jdi = serializer.LoadDestinationDataInfo(dataInfo.DestinationType, jobDestinationInfo);
                configuration.InitializeDestination += (sender, args) => args.Destination.JobDestinationInfo = jdi;
            }
            return configuration;
        }

        public static IJobTrigger ToJobTrigger(this JobTriggerDataInfo dataInfo, IJobInfo jobInfo)
        {
            // Creates a new trigger factory from the job on every call; use the factory overload
            // to reuse one across many records.
            return dataInfo.ToJobTrigger(jobInfo, jobInfo.CreateJobTriggersFactory());
        }

        public static IJobTrigger ToJobTrigger(this JobTriggerDataInfo dataInfo, IJobInfo jobInfo, IJobTriggersFactory factory)
        {
            // This call passes no serializer, unlike the trigger creation inside LoadJobInfo.
            var jobTrigger = factory.CreateJobTrigger(jobInfo, dataInfo.TriggerId, dataInfo.TriggerTypeId, dataInfo.TriggerSettings);
            jobTrigger.Ord = dataInfo.Ord;
            return jobTrigger;
        }

        #endregion

        /// <summary>
        /// Returns the name from Strings for the two known engines; any other value, including an
        /// integer cast to ArchiveEngine, gets the unknown-engine name.
        /// </summary>
        public static string GetName(this ArchiveEngine engine)
        {
            switch (engine)
            {
                case ArchiveEngine.EInternal:
                    return Strings.Arch_ArchiveEngineInternalName;
                case ArchiveEngine.E7Zip:
                    return Strings.Arch_ArchiveEngine7ZipName;
                default:
                    return Strings.Arch_ArchiveEngineUnknownName;
            }
        }
    }
}
