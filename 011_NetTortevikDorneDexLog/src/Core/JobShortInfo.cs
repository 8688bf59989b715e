/*
 * Carries a job's identity and basic settings as a data contract, so only the members marked
 * DataMember take part in serialization.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Log.Core
{
	[DataContract]
	public class JobShortInfo : IJobShortInfo, ICloneable
	{
		[DataMember]
		public JobId Id { get; set; }

		[DataMember]
		public string Oid { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public ServerType? ServerType { get; set; }

		[DataMember]
		public bool IsScheduled { get; set; }

		[DataMember]
		public byte JobType { get; set; }

		[DataMember]
		public long JobCredentialsLocalId { get; set; }

		[DataMember]
		public ElementInfo ElementInfo { get; set; }

		public object Clone()
		{
			// Member-by-member copy: each value is assigned as is, so any object a property refers
			// to is shared by the copy and the original.
			return new JobShortInfo
			{
				Id = Id,
				Oid = Oid,
				Name = Name,
				ServerType = ServerType,
				IsScheduled = IsScheduled,
				JobType = JobType,
				JobCredentialsLocalId = JobCredentialsLocalId,
				ElementInfo = ElementInfo
			};
		}
	}
}
