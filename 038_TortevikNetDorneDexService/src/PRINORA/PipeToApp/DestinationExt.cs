/*
 * Maps DorneDex destination and job-destination objects into the short data contracts of the
 * PRINORA channel. The JobDestinationData overload builds its result from the other two
 * ToShortInfo overloads and copies the order value. The configuration overload uses the supplied
 * destination list to attach element status, and GetTag adds a preset tag for one destination
 * type. The class keeps no state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Client.Resources;
using Net.Tortevik.DorneDex.Defs;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Folder;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.JobScripting;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Messages.Data.Job.Email;
using Quartz;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.Compression;
using PRINORA.Channel.Contract.DataContract.JobInfo.DatabaseBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup;
using PRINORA.Channel.Contract.DataContract.JobInfo.Scripts;
using PRINORA.Channel.Contract.DataContract.Restore;
using Environment = System.Environment;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    static class DestinationExt
    {
        /// <summary>
        /// The destinations list is used only in the configuration lookup. data.JobDestinationInfo
        /// is read twice, so it and data.Configuration must be non-null.
        /// </summary>
        public static JobLinkDestinationShortInfo ToShortInfo(this JobDestinationData data, IEnumerable<DestinationDataInfo> destinations)
        {
            return new JobLinkDestinationShortInfo
            {
                Destination = ToShortInfo(data.Configuration, destinations),
                JobDestination = ToShortInfo(data.JobDestinationInfo),
                Ord = data.JobDestinationInfo.Ord
            };
        }

        /// <summary>
        /// DestinationType is cast by numeric value, so both enums must use the same numbers.
        /// </summary>
        public static DestinationShortInfo ToShortInfo(this IConfiguration configuration, IEnumerable<DestinationDataInfo> destinations)
        {
            return new DestinationShortInfo
            {
                Id = configuration.Id.LocalId,
                Name = configuration.Name,
                DestinationType = (global::PRINORA.Channel.Contract.DataContract.Enum.DestinationType)configuration.DestinationTypeId,
                ElementInfo = destinations
                    .Where(x => x.DestinationId.LocalId == configuration.Id.LocalId && x.ElementInfo != null)
                    .Select(x => new global::PRINORA.Channel.Contract.DataContract.ElementInfo
                    {
                        // Only the first destination whose local id matches and whose element info
                        // is set is used. If none match, ElementInfo stays null.
                        Status = (global::PRINORA.Channel.Contract.DataContract.ElementStatus)x.ElementInfo.Status,
                        Message = x.ElementInfo.Message
                    })
                    .FirstOrDefault(),
                Tag = GetTag(configuration),
            };
        }

        /// <summary>
        /// For type id 12 the configuration must be an S3CompatibleConfiguration, since the as-cast
        /// result is dereferenced directly. Every other type gets a null tag.
        /// </summary>
        static string GetTag(IConfiguration configuration)
        {
            return configuration.DestinationTypeId == 12 ?
                (configuration as S3CompatibleConfiguration).PresetType.ToString() : null;
        }

        /// <summary>
        /// IsEmergency is true only for the Emergency job destination type.
        /// </summary>
        public static JobDestinationShortInfo ToShortInfo(this IJobDestinationInfo info)
        {
            return new JobDestinationShortInfo
            {
                Path = info.Path,
                IsEmergency = info.JobDestinationType == JobDestinationType.Emergency
            };
        }
    }
}
