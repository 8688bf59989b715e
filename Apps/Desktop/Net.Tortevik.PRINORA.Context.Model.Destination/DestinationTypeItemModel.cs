using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.Destination
{
	/// <summary>A kind of destination the user may add to a job, as the list of kinds shows it.</summary>
	public class DestinationTypeItemModel
	{
		public DestinationTypeItemModel(DestinationType destinationType, string name, bool isEnabled = true)
		{
			DestinationType = destinationType;
			Name = name;
			IsEnabled = isEnabled;
		}

		public DestinationType DestinationType { get; }

		public string Name { get; }

		/// <summary>False when the licence does not offer it.</summary>
		public bool IsEnabled { get; }
	}
}
