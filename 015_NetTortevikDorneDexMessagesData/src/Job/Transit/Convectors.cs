/*
 * Extension methods that turn job and destination messages into their web transit forms. Each
 * typed id becomes its GlobalId, and the other fields are copied as they are. For a JobDataInfo,
 * the array mappings call the destination, job destination and trigger overloads below, which the
 * compiler picks by element type.
 */
using System.Linq;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Transit;

namespace Net.Tortevik.DorneDex.Messages.Data.Job.Transit
{
	public static class Convectors
	{
		/// <summary>
		/// JobCredentialsId uses ?. so a missing credentials id yields null, while JobId is read
		/// directly. ServerType is not carried over.
		/// </summary>
		public static JobRunWebDataInfo ToWebDataInfo(this JobRunDataInfo jrdi)
		{
			return new JobRunWebDataInfo
			{
				JobId = jrdi.JobId.GlobalId,
				JobCredentialsId = jrdi.JobCredentialsId?.GlobalId,
				JobName = jrdi.JobName,
				MessageType = jrdi.MessageType,
				BackupType = jrdi.BackupType,
				SpecifiedDatabases = jrdi.SpecifiedDatabases,
				SpecifiedDatabasesOnly = jrdi.SpecifiedDatabasesOnly
			};
		}

		/// <summary>
		/// Produces the same id, name and type fields as the JobRunDataInfo overload, but without
		/// the backup settings.
		/// </summary>
		public static JobShortWebDataInfo ToWebDataInfo(this JobShortDataInfo jsdi)
		{
			return new JobShortWebDataInfo
			{
				MessageType = jsdi.MessageType,
				JobId = jsdi.JobId.GlobalId,
				JobCredentialsId = jsdi.JobCredentialsId?.GlobalId,
				JobName = jsdi.JobName
			};
		}
		
		/// <summary>
		/// Destinations, JobDestinations and JobTriggers must be non-null, because
		/// Enumerable.Select throws ArgumentNullException on a null source. Empty arrays map to
		/// empty arrays. Fields such as LastModifiedAt, CreatedAt, Oid, ServiceVersion, JobType and
		/// ServerType are not copied.
		/// </summary>
		public static JobWebDataInfo ToWebDataInfo(this JobDataInfo jdi)
		{
			return new JobWebDataInfo
			{
				Destinations = jdi.Destinations.Select(x => x.ToWebDataInfo()).ToArray(),
				IsScheduled = jdi.IsScheduled,
				JobCredentialsId = jdi.JobCredentialsId?.GlobalId,
				JobDestinations = jdi.JobDestinations.Select(x => x.ToWebDataInfo()).ToArray(),
				JobId = jdi.JobId.GlobalId,
				JobInfo = jdi.JobInfo,
				JobName = jdi.JobName,
				JobTriggers = jdi.JobTriggers.Select(x => x.ToWebDataInfo()).ToArray(),
				JobVersion = jdi.JobVersion,
				MessageType = jdi.MessageType,
				ScheduleInfo = jdi.ScheduleInfo
			};
		}
		
		/// <summary>
		/// Fully qualified as Destination.DestinationDataInfo because this file only imports the
		/// Destination.Transit namespace.
		/// </summary>
		public static DestinationWebDataInfo ToWebDataInfo(this Destination.DestinationDataInfo ddi)
		{
			return new DestinationWebDataInfo
			{
				DestinationId = ddi.DestinationId.GlobalId,
				AccessInfo = ddi.AccessInfo,
				DestinationName = ddi.DestinationName,
				DestinationSettings = ddi.DestinationSettings,
				DestinationType = ddi.DestinationType,
				DestinationVersion = ddi.DestinationVersion
			};
		}
		
		public static JobDestinationWebDataInfo ToWebDataInfo(this JobDestinationDataInfo ddi)
		{
			return new JobDestinationWebDataInfo
			{
				DestinationId = ddi.DestinationId.GlobalId,
				Configuration = ddi.Configuration,
				Ord = ddi.Ord
			};
		}
		
		/// <summary>
		/// Ord is the only trigger field left out.
		/// </summary>
		public static JobTriggerWebDataInfo ToWebDataInfo(this JobTriggerDataInfo ddi)
		{
			return new JobTriggerWebDataInfo
			{
				JobId = ddi.JobId.GlobalId,
				TriggerId = ddi.TriggerId,
				TriggerSettings = ddi.TriggerSettings,
				TriggerTypeId = ddi.TriggerTypeId
			};
		}
	}
}
