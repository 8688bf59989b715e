using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Restore
{
	/// <summary>What a restore job can restore, as found on a job's destinations.</summary>
	[DataContract]
	public class RestoreItemsSourceInfo
	{
	}
}
