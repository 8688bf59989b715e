using System;
using Net.Tortevik.DorneDex.Tools.DateTime;
using Xunit;

namespace Tests.Tools
{
	public class DateTimeToolsTests
	{
		[Fact]
		public void GetNextUniversalTimeWithDst_DailyRunAfterTheAutumnChange_KeepsTheLocalTime()
		{
			// Daily at 01:00 in Berlin; the clocks go back on 25 October 2026 at 03:00.
			var zone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
			var first = new DateTimeOffset(2026, 10, 19, 23, 0, 0, TimeSpan.Zero);
			var after = new DateTimeOffset(2026, 10, 24, 23, 30, 0, TimeSpan.Zero);

			var next = DateTimeTools.GetNextUniversalTimeWithDst(first, after, TimeSpan.FromDays(1), zone);

			// 01:00 in Berlin is 23:00 UTC in summer time and 00:00 UTC in winter time. So the run
			// after 24 Oct 23:30 UTC falls on 26 Oct 00:00 UTC, an hour later in UTC than the
			// first.
			Assert.Equal(new DateTimeOffset(2026, 10, 26, 0, 0, 0, TimeSpan.Zero), next);
		}
	}
}
