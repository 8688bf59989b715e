/*
 * Cancel message that identifies its target by MessageId, by BackupId, or by both.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Job
{
	[DataContract]
	public class JobCancelDataInfo : MessageInfoBase
	{
		public static JobCancelDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<JobCancelDataInfo>(data);
		}

		/// <summary>
		/// Both ids are nullable, so an id that is absent from the JSON deserializes to null rather
		/// than 0.
		/// </summary>
		[DataMember]
		public long? MessageId { get; set; }

		[DataMember]
		public long? BackupId { get; set; }

		public override short MessageType { get; set; }
	}
}
