/*
 * Links a job to one destination through a DestinationId, a configuration string and an Ord value.
 * It serializes to JSON through ToString and is read back through CreateInstance.
 */
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Job
{
	[DataContract]
	public class JobDestinationDataInfo
	{
		public static JobDestinationDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<JobDestinationDataInfo>(data);
		}

		[DataMember]
		public DestinationId DestinationId { get; set; }

		[DataMember]
		public string Configuration { get; set; }

		[DataMember]
		public byte Ord { get; set; }

		/// <summary>
		/// Returns the JSON text that CreateInstance accepts, so ToString and CreateInstance
		/// round-trip; it never returns null, since this is never null.
		/// </summary>
		public override string ToString()
		{
			return DataSerialization.Serialize(this);
		}
	}
}
