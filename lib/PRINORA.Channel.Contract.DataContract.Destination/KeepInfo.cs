using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination
{
	/// <summary>
	/// How long the backups in a destination are kept: months and days (the service's
	/// KeepMonths/KeepDays). Zero for both keeps them for ever.
	/// </summary>
	[DataContract]
	public class KeepInfo
	{
		[DataMember]
		public int Months { get; set; }

		[DataMember]
		public int Days { get; set; }
	}
}
