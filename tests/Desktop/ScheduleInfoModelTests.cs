using System;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Xunit;

namespace Tests.Desktop
{
	public class ScheduleInfoModelTests
	{
		/// <summary>
		/// This date is a Monday. The plan tests depend on its weekday.
		/// </summary>
		private static readonly DateTime Monday = new DateTime(2026, 12, 7);

		private static ScheduleInfoModel Schedule(int fullHours, int logHours)
		{
			// Id 1 with no contract gives the default schedule.
			var model = ScheduleInfoModel.FromContract(1, null);
			model.IsEnabled = true;
			model.StartAt = Monday;
			model.BackupInfos[BackupType.Full].Hours = fullHours;
			model.BackupInfos[BackupType.LogTran].IsEnabled = logHours > 0;
			model.BackupInfos[BackupType.LogTran].Hours = logHours;
			return model;
		}

		/// <summary>
		/// Intervals are in seconds: 86400 is 24 h, and 5400 is 1 h 30 min.
		/// </summary>
		[Theory]
		[InlineData(86400, 24, 0)]
		[InlineData(5400, 1, 30)]
		[InlineData(0, 0, 0)]
		public void IntervalsGoToTheServiceInSeconds(int seconds, int hours, int minutes)
		{
			var info = ScheduleBackupInfoModel.FromContract(BackupType.Full, new BackupInfo { Enabled = true, Interval = seconds });
			Assert.Equal(hours, info.Hours);
			Assert.Equal(minutes, info.Minutes);
			Assert.Equal(seconds, info.ToContract().Interval);
		}

		[Fact]
		public void ANewScheduleTakesTheDefaultPlanAndSurvivesTheContract()
		{
			var model = Schedule(24, 1);
			model.DaysOfMonth = "1,15";
			var back = ScheduleInfoModel.FromContract(1, model.ToContract());
			Assert.Equal(86400, back.ToContract().FullBackup.Interval);
			Assert.True(back.ToContract().LogTranBackup.Enabled);
			Assert.False(back.ToContract().DiffBackup.Enabled);
			Assert.Equal("1,15", back.DaysOfMonth);
		}

		[Fact]
		public void ThePlanRunsTheLargerBackupWhenKindsMeet()
		{
			// Starting one minute before Monday 00:00 gives a full backup at 00:00, logs at 06, 12
			// and 18, and a full at the next 00:00, where full and log meet and full wins.
			var plan = Schedule(24, 6).CalculatePlan(Monday.AddMinutes(-1));
			Assert.Equal(ScheduleInfoModel.PlanSize, plan.Count);
			Assert.Equal(new[] { BackupType.Full, BackupType.LogTran, BackupType.LogTran, BackupType.LogTran, BackupType.Full },
				plan.Take(5).Select(p => p.BackupType).ToArray());
			Assert.Equal(Monday.AddHours(6), plan[1].NextExecution);
		}

		[Fact]
		public void ThePlanKeepsToTheWeekDaysAndDailyHours()
		{
			var model = Schedule(24, 1);
			// Only Tuesday is allowed, so Monday yields nothing. Hourly logs within 9 to 11 give
			// 9, 10 and 11, both ends included.
			model.BusinessDays = new BusinessDays { Tuesday = true };
			model.AllowedDailyBusinessTime = true;
			model.DailyBusinessTimeStart = Monday.AddHours(9);
			model.DailyBusinessTimeEnd = Monday.AddHours(11);
			var plan = model.CalculatePlan(Monday);
			Assert.All(plan, p => Assert.Equal(DayOfWeek.Tuesday, p.NextExecution.DayOfWeek));
			Assert.Equal(new[] { 9, 10, 11 }, plan.Take(3).Select(p => p.NextExecution.Hour));
			// A disabled schedule plans nothing.
			Assert.Empty(Schedule(24, 0).With(m => m.IsEnabled = false).CalculatePlan(Monday));
		}

		[Theory]
		[InlineData("1, 15, 28-31", 6)]
		[InlineData("", 0)]
		public void DaysOfMonthAreParsed(string days, int count)
		{
			Assert.Equal(count, ScheduleInfoModel.ParseDaysOfMonth(days).Count);
		}

		[Theory]
		[InlineData("0")]
		[InlineData("32")]
		[InlineData("5-3")]
		[InlineData("x")]
		public void WrongDaysOfMonthAreRefused(string days)
		{
			Assert.Throws<FormatException>(() => ScheduleInfoModel.ParseDaysOfMonth(days));
		}

		[Theory]
		[InlineData("nokind")]
		[InlineData("noweekday")]
		[InlineData("monthdays")]
		[InlineData("hours")]
		public void AWrongScheduleIsNotSaved(string fault)
		{
			var model = Schedule(24, 0);
			switch (fault)
			{
				case "nokind": model.BackupInfos[BackupType.Full].IsEnabled = false; break;
				case "noweekday": model.BusinessDays = new BusinessDays(); break;
				case "monthdays": model.IsDaysOfMonthEnabled = true; model.DaysOfMonth = "40"; break;
				case "hours": model.AllowedDailyBusinessTime = true; model.DailyBusinessTimeStart = Monday.AddHours(18); model.DailyBusinessTimeEnd = Monday.AddHours(9); break;
			}
			// Validate returns a message for a wrong schedule and null otherwise.
			Assert.NotNull(model.Validate());
			// Refused before the service is asked.
			Assert.Throws<InvalidOperationException>(() => model.SaveScheduleCommand.Execute(null));
		}

		[Fact]
		public void ATypicalPlanIsCopiedIntoTheSchedule()
		{
			var model = Schedule(24, 0);
			var typical = new ScheduleTypicalPlanModel(model);
			typical.ApplyCommand.Execute(typical.PlanList[2]);
			Assert.True(model.BackupInfos[BackupType.Diff].IsEnabled);
			// The typical plan's rows are copied into the schedule, not shared.
			Assert.NotSame(typical.PlanList[2].BackupInfos[0], model.BackupInfos.BackupInfos[0]);
		}
	}

	internal static class TestExt
	{
		/// <summary>
		/// Returns the value so a change can be made inside an expression.
		/// </summary>
		public static T With<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}
	}
}
