/*
 * Retention settings for weekly, monthly and yearly tiers: each has an enable flag and a count,
 * plus a yearly anchor month. Changes raise notifications.
 */
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Destination.Core
{
	public interface IGfsKeepInfo : INotifyPropertyChanged
	{
		bool WeeklyEnabled { get; set; }
		int WeeklyWeeks { get; set; }
		bool MonthlyEnabled { get; set; }
		int MonthlyMonths { get; set; }
		bool YearlyEnabled { get; set; }
		int YearlyYears { get; set; }
		int YearlyAnchorMonth { get; set; }

		bool IsAnyTierEnabled { get; }
	}
}
