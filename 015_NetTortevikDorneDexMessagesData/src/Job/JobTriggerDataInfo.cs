/*
 * Data contract for one job trigger, with its id, owning JobId, type id, order and settings
 * string.
 */
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Messages.Data.Job
{
	[DataContract]
	public class JobTriggerDataInfo
	{
		[DataMember]
		public long TriggerId { get; set; }

		[DataMember]
		public JobId JobId { get; set; }

		[DataMember]
		public short TriggerTypeId { get; set; }

		/// <summary>
		/// Not copied by Convectors.ToWebDataInfo.
		/// </summary>
		[DataMember]
		public byte Ord { get; set; }

		[DataMember]
		public string TriggerSettings { get; set; }
	}
}
