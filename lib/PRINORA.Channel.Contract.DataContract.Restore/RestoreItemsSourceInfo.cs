using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>What a restore job can restore, as found on a job's destinations.</summary>
	[DataContract]
	public class RestoreItemsSourceInfo
	{
		/// <summary>Each backup found (its database or folder and when it was made), newest first.</summary>
		[DataMember]
		public RestoreItemInfo[] RestoreItemInfos { get; set; }
	}
}
