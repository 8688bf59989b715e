/*
 * Grandfather-father-son retention settings: the weekly, monthly and yearly tiers each have an
 * enable flag and a count, and the yearly tier also has an anchor month.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Destination
{
	[DataContract]
	public class GfsKeepInfo
	{
		[DataMember]
		public bool WeeklyEnabled { get; set; }

		[DataMember]
		public int WeeklyWeeks { get; set; }

		[DataMember]
		public bool MonthlyEnabled { get; set; }

		[DataMember]
		public int MonthlyMonths { get; set; }

		[DataMember]
		public bool YearlyEnabled { get; set; }

		[DataMember]
		public int YearlyYears { get; set; }

		[DataMember]
		public int YearlyAnchorMonth { get; set; }
	}
}
