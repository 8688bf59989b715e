using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.Destination
{
	/// <summary>A destination a job stores its backups in, as its list shows it.</summary>
	public class JobDestinationItemModel : ModelBase
	{
		public JobDestinationItemModel(int destinationId, string name, DestinationType destinationType)
		{
			DestinationId = destinationId;
			Name = name;
			DestinationType = destinationType;
		}

		public int DestinationId { get; }

		public string Name { get; }

		public DestinationType DestinationType { get; }
	}
}
