/*
 * Base job message holding the job id, name, server type and credentials id. JobDataInfo and
 * JobRunDataInfo extend it, and each hides CreateInstance with its own version. Convectors maps it
 * to JobShortWebDataInfo by taking the GlobalId of each id.
 */
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Messages.Data.Job
{
	#region Classes
	public class JobShortDataInfo : MessageInfoBase
	{
		#region Methods
		/// <summary>
		/// Returns null for a null or empty string, through DataSerialization.Deserialize.
		/// </summary>
		public static JobShortDataInfo CreateInstance(string data)
		{
			return DataSerialization.Deserialize<JobShortDataInfo>(data);
		}
		#endregion
		#region Properties
		[DataMember]
		public JobId JobId { get; set; }

		[DataMember]
		public string JobName { get; set; }
		
		[DataMember]
		public ServerType ServerType { get; set; }

		[DataMember]
		public JobCredentialsId JobCredentialsId { get; set; }
		
		/// <summary>
		/// No code here assigns it, so it keeps whatever the caller or the JSON provides.
		/// </summary>
		public override short MessageType { get; set; }
		#endregion
	}
	#endregion
}
