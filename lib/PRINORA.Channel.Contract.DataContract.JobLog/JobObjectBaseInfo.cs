using System;
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobLog
{
	/// <summary>One object of a job run as its log shows it: a backed-up object or a restored one.</summary>
	[DataContract]
	[KnownType(typeof(BackupObjectInfo))]
	[KnownType(typeof(RestoreObjectInfo))]
	public abstract class JobObjectBaseInfo
	{
		[DataMember]
		public string ObjectName { get; set; }

		/// <summary>When the object was backed up (for a restored one, its latest restore point).</summary>
		[DataMember]
		public DateTime BackupAt { get; set; }
	}
}
