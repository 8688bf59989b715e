using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Net.Tortevik.DorneDex.Tools.Schedule
{
	/// <summary>
	/// Days of the month a schedule runs on, as text: "*" for every day, else ids joined by
	/// commas: "1" to "31", and "L" for the last day of the month.
	/// </summary>
	public static class ScheduleUtils
	{
		public const string AllDays = "*";
		public const string LastDay = "L";

		/// <summary>
		/// The ids of <paramref name="value"/> in order, each once, invalid ones dropped; "*" when
		/// any part is "*". An empty value gives "*" with <paramref name="emptyAsAllDays"/>, else "".
		/// </summary>
		public static string NormalizeMonthDays(string value, bool emptyAsAllDays = false)
		{
			var parts = (value ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
											   .Select(p => p.Trim())
											   .ToList();
			if (parts.Contains(AllDays))
				return AllDays;

			var days = new SortedSet<int>();
			var last = false;
			foreach (var part in parts)
			{
				if (string.Equals(part, LastDay, StringComparison.OrdinalIgnoreCase))
					last = true;
				else if (int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out var day) && day >= 1 && day <= 31)
					days.Add(day);
			}

			var ids = days.Select(d => d.ToString(CultureInfo.InvariantCulture)).ToList();
			if (last)
				ids.Add(LastDay);
			if (ids.Count == 0)
				return emptyAsAllDays ? AllDays : string.Empty;
			return string.Join(",", ids);
		}

		/// <summary>
		/// The ids that <paramref name="date"/> matches: its day, and "L" on the last day of its
		/// month.
		/// </summary>
		public static IEnumerable<string> GetMonthDayIds(System.DateTime date)
		{
			yield return date.Day.ToString(CultureInfo.InvariantCulture);
			if (date.Day == System.DateTime.DaysInMonth(date.Year, date.Month))
				yield return LastDay;
		}
	}
}
