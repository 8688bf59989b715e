/*
 * Full job record built on JobShortDataInfo, adding version, schedule, destinations, triggers,
 * timestamps and type. Convectors.ToWebDataInfo maps it to JobWebDataInfo, and in doing so it
 * walks the Destinations, JobDestinations and JobTriggers arrays.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Job
{
	#region Class
	public class JobDataInfo :
		JobShortDataInfo
	{
		#region Methods
		/// <summary>
		/// The new modifier hides JobShortDataInfo.CreateInstance, so the class name used at the
		/// call site decides which type the JSON is read into.
		/// </summary>
		public static new JobDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<JobDataInfo>(data);
		}
		#endregion
		#region Properties
		[DataMember]
		public int JobVersion { get; set; }
		[DataMember]
		public string JobInfo { get; set; }
		[DataMember]
		public bool IsScheduled { get; set; }
		[DataMember]
		public string ScheduleInfo { get; set; }
		[DataMember]
		public DestinationDataInfo[] Destinations { get; set; }
		[DataMember]
		public JobDestinationDataInfo[] JobDestinations { get; set; }
		[DataMember]
		public JobTriggerDataInfo[] JobTriggers { get; set; }
		[DataMember]
		public DateTime LastModifiedAt { get; set; }
		[DataMember]
		public DateTime? CreatedAt { get; set; }
		[DataMember]
		public string Oid { get; set; }
		[DataMember]
		public string ServiceVersion { get; set; }
		[DataMember]
		public byte JobType { get; set; }

		/// <summary>
		/// Unlike the other properties it has no DataMember attribute.
		/// </summary>
		public string SystemCredentials
		{
			get;
			set;
		}
		#endregion
	}
	#endregion
}
