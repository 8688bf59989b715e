using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Log.RestoreJob.Enum;
using Tortevik.SqlServerMeta.Restore;

namespace PRINORA.Channel.Contract.DataContract.JobLog
{
	/// <summary>A restored object of a run: how it was restored and how that ended.</summary>
	[DataContract]
	public class RestoreObjectInfo : JobObjectBaseInfo
	{
		[DataMember]
		public RestoreType RunType { get; set; }

		[DataMember]
		public RestoreObjectState ObjectState { get; set; }
	}
}
