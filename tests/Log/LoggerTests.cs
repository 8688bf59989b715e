using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Core.Log;
using Xunit;

namespace Tests.Log
{
	/// <summary>How the job logger builds records and which ones reach its subscribers.</summary>
	public class LoggerTests
	{
		/// <summary>
		/// Every event that passes the level is captured in order, so tests check what subscribers
		/// saw, not only what the call returned.
		/// </summary>
		private static (Logger logger, List<LogRecordEventArgs> seen) NewLogger(Severity level)
		{
			var logger = new Logger { Level = level };
			var seen = new List<LogRecordEventArgs>();
			logger.OnLog += (s, e) => seen.Add(e);
			return (logger, seen);
		}

		[Fact]
		public void JobLogs_ThroughTheLogger_ReachSubscribersWithTheirParameters()
		{
			var (logger, seen) = NewLogger(Severity.Debug);

			// The trailing strings are name/value pairs. Four strings give two parameters, kept in
			// the order given.
			var record = logger.LogInfo("Job_Start5", "JobName", "nightly", "Database", "shop");

			var e = Assert.Single(seen);
			Assert.Same(record, e.Record);
			Assert.Equal(Severity.Info, e.Record.Severity);
			Assert.Equal(new[] { "JobName=nightly", "Database=shop" }, e.Record.Parameters.Select(p => p.Name + "=" + p.Value));
			// With no earlier record passed in, the logger makes a key of its own; the test only
			// requires it to be non-empty.
			Assert.False(string.IsNullOrEmpty(e.Record.BackupLogKey));
			Assert.False(e.Record.IsDynamic);
		}

		/// <summary>
		/// Severities rise Debug &lt; Info &lt; Warning &lt; Error, so a level of Info lets three
		/// of the four calls through and Error lets one through.
		/// </summary>
		[Theory]
		[InlineData(Severity.Debug, 4)]
		[InlineData(Severity.Info, 3)]
		[InlineData(Severity.Warning, 2)]
		[InlineData(Severity.Error, 1)]
		public void RecordsBelowTheLevel_AreDroppedButStillReturned(Severity level, int passed)
		{
			var (logger, seen) = NewLogger(level);

			var records = new[]
			{
				logger.LogDebug("a"), logger.LogInfo("b"), logger.LogWarning("c"), logger.LogError("d")
			};

			Assert.Equal(passed, seen.Count);
			// The level only decides who is notified; each call still returns its record.
			Assert.All(records, Assert.NotNull);
			Assert.All(seen, e => Assert.True(e.Record.Severity >= level));
		}

		[Fact]
		public void ImportantWarning_IsRememberedOnlyWhenItPassesTheLevel()
		{
			// Level Error drops the warning before it is checked, so even this action type leaves
			// the flag unset.
			var (logger, _) = NewLogger(Severity.Error);
			logger.LogWarning("Job_SkipDatabaseBackup2");
			Assert.False(logger.ExistImportantWarnings);

			logger.Level = Severity.Warning;
			// Only some action types count. An ordinary warning that passes the level does not set
			// the flag.
			logger.LogWarning("Job_Other");
			Assert.False(logger.ExistImportantWarnings);
			logger.LogWarning("Job_SkipDatabaseBackup2");
			Assert.True(logger.ExistImportantWarnings);
		}

		[Fact]
		public void ForcedSections_Nest_AndMarkTheRecordsMadeInside()
		{
			var (logger, seen) = NewLogger(Severity.Debug);

			// Sections count depth: after two begins, one end still leaves records forced, and
			// only the second end clears it.
			logger.BeginForcedSection();
			logger.BeginForcedSection();
			logger.LogInfo("inside");
			logger.EndForcedSection();
			logger.LogInfo("still inside");
			logger.EndForcedSection();
			logger.LogInfo("outside");

			Assert.Equal(new[] { true, true, false }, seen.Select(e => e.Record.IsForced));
			// The flag is carried both on the record and on the event args.
			Assert.Equal(new[] { true, true, false }, seen.Select(e => e.IsForced));
		}

		[Fact]
		public void FollowUpRecord_KeepsTheKeyOfTheFirstAndIsDynamic()
		{
			var (logger, seen) = NewLogger(Severity.Debug);

			var first = logger.LogInfo("Job_Progress", "Percent", "10");
			// Passing an earlier record reuses its key and marks the new one dynamic. Passing null
			// acts like a fresh record with a key of its own.
			var next = logger.LogInfo(first, "Job_Progress", "Percent", "20");
			var alone = logger.LogInfo((ILogRecord)null, "Job_Progress", "Percent", "30");

			Assert.Equal(first.BackupLogKey, next.BackupLogKey);
			Assert.True(next.IsDynamic);
			Assert.NotEqual(first.BackupLogKey, alone.BackupLogKey);
			Assert.Equal(3, seen.Count);
		}

		[Fact]
		public void FlatParameterList_MustHoldPairs()
		{
			var (logger, seen) = NewLogger(Severity.Debug);

			// An odd count of name/value strings throws before anything is published, in both the
			// Ex and the params overloads.
			Assert.Throws<InvalidOperationException>(() => logger.LogInfoEx("Job_X", "a", "1", "b"));
			Assert.Throws<InvalidOperationException>(() => logger.LogInfo("Job_X", "a", "1", "b", "2", "c"));
			Assert.Empty(seen);
		}

		[Fact]
		public void ErrorWithException_CarriesTheExceptionAsParameter()
		{
			var (logger, seen) = NewLogger(Severity.Debug);
			Exception thrown;
			try { throw new InvalidOperationException("disk full"); }
			catch (Exception ex) { thrown = ex; }

			// The exception is added after the given pairs, so it is the second parameter: its
			// message goes in Value and its stack trace in AdditionalInfo.
			logger.LogError(thrown, "Job_Failed", "Database", "shop");

			var p = seen.Single().Record.Parameters;
			Assert.Equal("Database", p[0].Name);
			Assert.Equal(Logger.ExceptionParamName, p[1].Name);
			Assert.Contains("disk full", p[1].Value);
			Assert.Equal(thrown.StackTrace, p[1].AdditionalInfo);
		}

		[Fact]
		public void Silencer_RaisesTheLevelForItsBlockAndRestoresItAfterAThrow()
		{
			var (logger, seen) = NewLogger(Severity.Info);

			// With no level given, SilentA drops the warning but lets the error through. The level
			// must come back even though the block throws.
			Assert.Throws<InvalidOperationException>(() => JobLogSilencer.SilentA(() =>
			{
				logger.LogWarning("hidden");
				logger.LogError("shown");
				throw new InvalidOperationException();
			}, logger));
			// SilentF returns the block's result; here that is the level in force inside the
			// block.
			var level = JobLogSilencer.SilentF(() => logger.Level, logger, Severity.Warning);

			Assert.Equal(Severity.Warning, level);
			Assert.Equal(Severity.Info, logger.Level);
			Assert.Equal(new[] { "shown" }, seen.Select(e => e.Record.ActionType));
		}

		[Fact]
		public void BackupObject_ReturnsTheIdAHandlerGave()
		{
			var logger = new Logger();
			var record = new BackupObjectRecord { ObjectName = "shop" };
			// With no handler subscribed the id is null. A handler sets it on the record it is
			// given.
			Assert.Null(logger.BackupObject('F', record));

			logger.OnBackupObject += (s, e) => e.BackupObjectRecord.Id = 42;
			Assert.Equal(42, logger.BackupObject('F', record));
		}
	}
}
