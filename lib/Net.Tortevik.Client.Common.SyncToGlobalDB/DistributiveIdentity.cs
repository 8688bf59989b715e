using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
	/// <summary>
	/// The id an entity keeps across installations, beside its local and global ids.
	/// </summary>
	[DataContract]
	public class DistributiveIdentity<T>
	{
		public DistributiveIdentity()
		{
		}

		public DistributiveIdentity(T distributiveId)
		{
			DistributiveId = distributiveId;
		}

		[DataMember]
		public T DistributiveId { get; set; }

		public override string ToString()
		{
			return $"{nameof(DistributiveId)}: \"{DistributiveId}\"";
		}
	}
}
