/*
 * Drives Quartz fire times at a fixed interval that is interpreted in a given time zone, with
 * every candidate time computed by DateTimeTools.GetNextUniversalTimeWithDst from StartTimeUtc, a
 * reference instant, RepeatInterval and TimeZone. ComputeFirstFireTimeUtc seeds the next fire
 * time, Triggered shifts it into the previous fire time and computes a new one, and the two update
 * methods recompute it after a misfire or a calendar change. All of them go through
 * GetFireTimeAfter, which retries until the answer lies strictly after the reference time.
 * Wherever a calendar is given, excluded times are skipped, and any time past the cut-off year
 * ends scheduling with null.
 */
using System;
using Net.Tortevik.DorneDex.Tools.DateTime;
using Newtonsoft.Json;
using NLog;
using Quartz;
using Quartz.Impl.Triggers;
using ITrigger = Quartz.ITrigger;
using LogManager = NLog.LogManager;
using SystemTime = Quartz.SystemTime;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    /// <inheritdoc cref="AbstractTrigger" />
    /// <inheritdoc cref="ITimeZoneIntervalTrigger" />
    /// <inheritdoc cref="IMutableTrigger" />
    /// <inheritdoc cref="ITrigger" />
    /// <inheritdoc cref="IComparable{T}" />
    /// <remarks>
    ///     Implementation is based on the standard Quartz implementation (SimpleTriggerImpl).
    /// </remarks>
    [Serializable]
    public class TimeZoneIntervalTriggerImpl : AbstractTrigger, ITimeZoneIntervalTrigger
    {
        /// <summary>
        /// Each access asks NLog for the logger again, so every method reads it once into a local
        /// and uses that copy for the rest of the call.
        /// </summary>
        private static Logger Logger => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both fire times start empty. Triggered copies next into previous, the Set methods let
        /// the scheduler overwrite either one directly, and the update methods rebuild next from
        /// these values.
        /// </summary>
        private DateTimeOffset? _previousFireTimeUtc = null!;
        private DateTimeOffset? _nextFireTimeUtc = null!;
        /// <summary>
        /// Cut-off year, fixed once at construction as the local year plus three. It is the lower
        /// bound of <see cref="YearToGiveupSchedulingAt" />.
        /// </summary>
        private readonly int _yearToGiveupSchedulingAt;

        /// <summary>
        /// Effective cut-off year: the current local year plus three, never earlier than the year
        /// fixed at construction. Any computed fire time past it ends scheduling with null instead
        /// of searching forward without bound.
        /// </summary>
        private int YearToGiveupSchedulingAt =>
            Math.Max(_yearToGiveupSchedulingAt, System.DateTime.Now.Year + 3);

        /// <inheritdoc cref="TimeZoneIntervalTriggerImpl" />
        public TimeZoneIntervalTriggerImpl(TimeSpan repeatInterval, TimeZoneInfo timeZone)
        {
            RepeatInterval = repeatInterval;
            TimeZone = timeZone;
            // Fixes the floor of the cut-off year, so a trigger built in one year keeps at least
            // that year plus three even if the clock reads an earlier year later.
            _yearToGiveupSchedulingAt = System.DateTime.Now.Year + 3;
        }

        /// <summary>
        /// Only the interval and time zone come from the builder; start time, key and calendar are
        /// held by AbstractTrigger and set elsewhere.
        /// </summary>
        public TimeZoneIntervalTriggerImpl(TimeZoneIntervalScheduleBuilder builder) : this(
            builder.RepeatInterval,
            builder.TimeZone
        )
        {
        }

        /// <inheritdoc />
        public override IScheduleBuilder GetScheduleBuilder()
        {
            // Passes back just the two values the builder constructor accepts, so rebuilding
            // through this builder restores interval and zone but nothing else.
            return new TimeZoneIntervalScheduleBuilder(RepeatInterval,
                TimeZone
            );
        }

        /// <inheritdoc />
        public override bool GetMayFireAgain()
        {
            // The trigger never reports that it is finished on its own; an end shows up only as a
            // null next fire time once the cut-off year is passed.
            return true;
        }

        /// <inheritdoc />
        public override DateTimeOffset? GetNextFireTimeUtc()
        {
            return _nextFireTimeUtc;
        }

        /// <inheritdoc />
        public override DateTimeOffset? GetFireTimeAfter(DateTimeOffset? afterTime)
        {
            DateTimeOffset? result;
            var logger = Logger;
            
            logger.Debug("{0}. Beign. Key: \"{1}\"; AfterTime: \"{2}\".",
                nameof(GetFireTimeAfter),
                Key,
                afterTime
            );

            try
            {
                // A null reference time means "from now": for example, UpdateWithNewCalendar
                // passes a previous fire time that is still null before the first fire.
                if (!afterTime.HasValue)
                {
                    afterTime = SystemTime.UtcNow();
                    logger.Debug("{0}. Settings current UTC time... Key: \"{1}\"; AfterTime: \"{2}\".",
                        nameof(GetFireTimeAfter),
                        Key,
                        afterTime
                    );
                }

                // If the helper returns null, the comparison in the loop below is false, so null
                // is returned at once.
                result = DateTimeTools.GetNextUniversalTimeWithDst(
                    StartTimeUtc,
                    afterTime.Value,
                    RepeatInterval,
                    TimeZone
                );

                logger.Debug("{0}. Key: \"{1}\"; StartTimeUtc: \"{2}\"; RepeatInterval: \"{3}\"; Result: \"{4}\".",
                    nameof(GetFireTimeAfter),
                    Key,
                    StartTimeUtc,
                    RepeatInterval,
                    result);

                // deltaTime moves forward by one interval per pass while afterTime stays fixed, so
                // the loop ends at the first result strictly later than the original reference.
                // With afterTime 10:00 and a 1 h interval, a result of 10:00 leads to a retry from
                // 11:00.
                var deltaTime = afterTime.Value;
                while (result <= afterTime)
                {
                    deltaTime += RepeatInterval;

                    logger.Debug(
                        "{0}. Result <= afterTime. Trying with next after time. Key: \"{1}\"; NewDeltaTime: \"{2}\"; AfterTime: \"{3}\".",
                        nameof(GetFireTimeAfter),
                        Key,
                        deltaTime,
                        afterTime
                    );
                
                    result = DateTimeTools.GetNextUniversalTimeWithDst(
                        StartTimeUtc,
                        deltaTime,
                        RepeatInterval,
                        TimeZone
                    );

                    logger.Debug("{0}. Key: \"{1}\"; StartTimeUtc: \"{2}\"; RepeatInterval: \"{3}\"; Result: \"{4}\".",
                        nameof(GetFireTimeAfter),
                        Key,
                        StartTimeUtc,
                        RepeatInterval,
                        result);
                    
                    // Only results computed inside this retry loop are checked against the cut-off
                    // year; when one passes it, null is returned, and that null ends the calendar
                    // loops of the callers.
                    if (result!.Value.Year > YearToGiveupSchedulingAt)
                    {
                        result = null;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(GetFireTimeAfter));
                throw;
            }
            
            logger.Debug("{0}. Return: \"{1}\".",
                nameof(GetFireTimeAfter),
                result
            );

            return result;
        }

        /// <inheritdoc />
        public override DateTimeOffset? FinalFireTimeUtc => null;

        /// <inheritdoc />
        public override bool HasMillisecondPrecision => true;

        /// <inheritdoc />
        protected override bool ValidateMisfireInstruction(int misfireInstruction)
        {
            // Every misfire instruction is accepted; UpdateAfterMisfire below does not read it and
            // always recomputes from the current time.
            return true;
        }

        /// <inheritdoc />
        public override void UpdateAfterMisfire(ICalendar cal)
        {
            var nowUtc = SystemTime.UtcNow();
            
            var logger = Logger;
            logger.Debug("{0}. Begin. Key: \"{1}\"; NowUtc: \"{2}\"; PreviousFireTimeUtc: \"{3}\"; NextFireTimeUtc: \"{4}\".",
                nameof(UpdateAfterMisfire),
                Key,
                nowUtc,
                _previousFireTimeUtc,
                _nextFireTimeUtc
            );
            
            try
            {
                // Fire times missed during the misfire are dropped: the next one is the first slot
                // after now. With a 1 h interval, slots at 09:00, 10:00 and 11:00 and now at
                // 10:30, the result is 11:00.
                _nextFireTimeUtc = GetFireTimeAfter(nowUtc);

                logger.Debug("{0}. Updated NextFireTimeUtc: \"{1}\".",
                    nameof(UpdateAfterMisfire),
                    _nextFireTimeUtc
                );

                if (cal is not null)
                {
                    logger.Debug("{0}. Checking next fire time UTC with the calendar...", nameof(UpdateAfterMisfire));
                
                    // Each pass asks for the slot after the excluded one and stops at the first
                    // slot the calendar includes or when the result becomes null.
                    while (_nextFireTimeUtc.HasValue && !cal.IsTimeIncluded(_nextFireTimeUtc.Value))
                    {
                        logger.Debug("{0}. Getting next fire time... NextTimeAfterUtc: \"{1}\".",
                            nameof(UpdateAfterMisfire),
                            _nextFireTimeUtc
                        );
                        
                        _nextFireTimeUtc = GetFireTimeAfter(_nextFireTimeUtc);
                        
                        // GetFireTimeAfter can already return null past the cut-off year; this
                        // check also catches a non-null result that lies past it, and setting null
                        // ends the loop.
                        if (
                            _nextFireTimeUtc.HasValue &&
                            _nextFireTimeUtc.Value.Year > YearToGiveupSchedulingAt
                        )
                        {
                            logger.Warn(
                                "{0}. Next year is too big. NextFireTimeUtc: \"{1}\"; YearToGiveupSchedulingAt: \"{2}\".",
                                nameof(UpdateAfterMisfire),
                                _nextFireTimeUtc,
                                YearToGiveupSchedulingAt
                            );
                            
                            _nextFireTimeUtc = null;
                        }
                    }

                    logger.Debug(
                        "{0}. Updated NextFireTimeUtc: \"{1}\".",
                        nameof(UpdateAfterMisfire),
                        _nextFireTimeUtc
                    );
                }
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(UpdateAfterMisfire));
                throw;
            }

            logger.Debug("{0}. Return.", nameof(UpdateAfterMisfire));
        }

        /// <inheritdoc />
        public override void UpdateWithNewCalendar(ICalendar cal, TimeSpan misfireThreshold)
        {
            var logger = Logger;
            logger.Debug(
                "{0}. Begin. Cal: \"{1}\"; MisfireThreshold: \"{2}\".",
                nameof(UpdateWithNewCalendar),
                cal,
                misfireThreshold
            );

            try
            {
                // Recomputes from the last actual fire rather than from now; when nothing has
                // fired yet the null previous time makes GetFireTimeAfter start from the current
                // UTC time.
                _nextFireTimeUtc = GetFireTimeAfter(_previousFireTimeUtc);
                // Without a calendar, or with no time left, the plain recomputed value stands.
                if (cal is null || _nextFireTimeUtc is null)
                    return;

                // Read once before the loop, so every candidate is compared against the same
                // instant.
                var nowUtc = SystemTime.UtcNow();

                while (_nextFireTimeUtc is not null && !cal.IsTimeIncluded(_nextFireTimeUtc.Value))
                {
                    _nextFireTimeUtc = GetFireTimeAfter(_nextFireTimeUtc);

                    // A null result means the cut-off year was reached and there is nothing more
                    // to skip.
                    if (_nextFireTimeUtc is null) break;

                    if (_nextFireTimeUtc.Value.Year > YearToGiveupSchedulingAt)
                        _nextFireTimeUtc = null;

                    // A candidate that is already late by at least the misfire threshold is
                    // skipped once more. With a 60 s threshold, now at 12:00 and a candidate at
                    // 11:58, the 120 s gap moves it one slot further before the calendar is
                    // checked again.
                    if (
                        _nextFireTimeUtc is not null &&
                        _nextFireTimeUtc < nowUtc &&
                        nowUtc - _nextFireTimeUtc.Value >= misfireThreshold
                    )
                        _nextFireTimeUtc = GetFireTimeAfter(_nextFireTimeUtc);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(UpdateWithNewCalendar));
                throw;
            }

            logger.Debug("{0}. Return.", nameof(UpdateWithNewCalendar));
        }

        /// <inheritdoc />
        public override void SetNextFireTimeUtc(DateTimeOffset? nextFireTime)
        {
            _nextFireTimeUtc = nextFireTime;
        }

        /// <inheritdoc />
        public override void SetPreviousFireTimeUtc(DateTimeOffset? previousFireTime)
        {
            _previousFireTimeUtc = previousFireTime;
        }

        /// <inheritdoc />
        public override DateTimeOffset? GetPreviousFireTimeUtc()
        {
            return _previousFireTimeUtc;
        }

        /// <inheritdoc />
        public override void Triggered(ICalendar cal)
        {
            // Incremented before the new time is computed, so the count includes the fire now
            // being processed.
            TimesTriggered++;

            var logger = Logger;
            logger.Debug(
                "{0}. Begin. Key: \"{1}\"; TimesTriggered: \"{2}\"; PreviousFireTimeUtc: \"{3}\"; NextFireTimeUtc: \"{4}\"; TimesTriggered: \"{5}\"; Cal: \"{6}\".",
                nameof(Triggered),
                Key,
                TimesTriggered,
                _previousFireTimeUtc,
                _nextFireTimeUtc,
                TimesTriggered,
                cal
            );

            // Must happen before next is overwritten below; otherwise the time that just fired
            // would be lost.
            _previousFireTimeUtc = _nextFireTimeUtc;

            try
            {
                // Calculates from the time that just fired, not from the current clock, so a slow
                // job does not move later slots.
                _nextFireTimeUtc = GetFireTimeAfter(_nextFireTimeUtc);

                logger.Debug(
                    "{0}. Fire times has beeen updated. PreviousFireTimeUtc: \"{1}\"; NextFireTimeUtc: \"{2}\".",
                    nameof(Triggered),
                    _previousFireTimeUtc,
                    _nextFireTimeUtc
                );

                if (cal is not null)
                {
                    while (_nextFireTimeUtc.HasValue && !cal.IsTimeIncluded(_nextFireTimeUtc.Value))
                    {
                        logger.Debug(
                            "{0}. Gettings next fire time... NextFireTimeAfter: \"{1}\".",
                            nameof(Triggered),
                            _nextFireTimeUtc
                        );
                        
                        _nextFireTimeUtc = GetFireTimeAfter(_nextFireTimeUtc);

                        logger.Debug(
                            "{0}. NextFireTime: \"{1}\".",
                            nameof(Triggered),
                            _nextFireTimeUtc
                        );

                        // A null result ends the loop at once; a result past the cut-off year is
                        // set to null and the loop condition then stops it.
                        if (!_nextFireTimeUtc.HasValue) break;
                        
                        if (_nextFireTimeUtc.Value.Year > YearToGiveupSchedulingAt)
                            _nextFireTimeUtc = null;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(Triggered));
                throw;
            }
            
            logger.Debug("{0}. Return.", nameof(Triggered));
        }

        /// <inheritdoc />
        public override DateTimeOffset? ComputeFirstFireTimeUtc(ICalendar cal)
        {
            // This first reading of the clock is the reference for the seed value; the loop below
            // reads the clock again on every test.
            var utcNow = SystemTime.UtcNow();
            
            var logger = Logger;
            var startTimeUtc = StartTimeUtc;
            logger.Debug(
                "{0}. Begin. Key: \"{1}\"; StartTimeUtc: \"{2}\"; NowUtc: \"{3}\"; RepeatInterval: \"{4}\"; Cal: \"{5}\".",
                nameof(ComputeFirstFireTimeUtc),
                Key,
                startTimeUtc,
                utcNow,
                RepeatInterval,
                cal
            );

            try
            {
                // The seed is the helper's answer for StartTimeUtc relative to now, and it may
                // still be at or before now.
                _nextFireTimeUtc = DateTimeTools.GetNextUniversalTimeWithDst(
                    startTimeUtc,
                    utcNow,
                    RepeatInterval,
                    TimeZone
                );
                
                logger.Debug("{0}. First computed value. Key: \"{1}\"; NextFireTimeUtc: \"{2}\"; NowUtc: \"{3}\".",
                    nameof(ComputeFirstFireTimeUtc),
                    Key,
                    _nextFireTimeUtc,
                    utcNow);

                // The assignment in the condition refreshes utcNow on every test, so time spent
                // computing is counted and the value that is returned lies after the clock as it
                // was on the last test.
                while (_nextFireTimeUtc.HasValue && _nextFireTimeUtc.Value <= (utcNow = SystemTime.UtcNow()))
                {
                    // Moves the candidate one interval forward and then uses it as the new start
                    // for the helper, so each pass starts from a later base than the one before.
                    _nextFireTimeUtc = _nextFireTimeUtc + RepeatInterval;
                    logger.Debug(
                        "{0}. NextFireTimeUtc is less than current UTC time. Computing for next value... Key: \"{1}\"; NextFireTimeUtc: \"{2}\".",
                        nameof(ComputeFirstFireTimeUtc),
                        Key,
                        _nextFireTimeUtc
                    );

                    _nextFireTimeUtc = DateTimeTools.GetNextUniversalTimeWithDst(
                        _nextFireTimeUtc.Value,
                        utcNow,
                        RepeatInterval,
                        TimeZone
                    );
                    
                    logger.Debug(
                        "{0}. NextFireTimeUtc computed. Key: \"{1}\"; NextFireTimeUtc: \"{2}\".",
                        nameof(ComputeFirstFireTimeUtc),
                        Key,
                        _nextFireTimeUtc
                    );
                }
                
                if (cal is not null)
                {
                    // Unlike the other calendar loops, this one breaks as soon as the cut-off year
                    // is passed, after setting null.
                    while (_nextFireTimeUtc.HasValue && !cal.IsTimeIncluded(_nextFireTimeUtc.Value))
                    {
                        _nextFireTimeUtc = GetFireTimeAfter(_nextFireTimeUtc);

                        if (!_nextFireTimeUtc.HasValue) break;

                        if (_nextFireTimeUtc.Value.Year > YearToGiveupSchedulingAt)
                        {
                            _nextFireTimeUtc = null;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(ComputeFirstFireTimeUtc));
                throw;
            }

            logger.Debug(
                "{0}. Return: \"{1}\". Key: \"{2}\".",
                nameof(ComputeFirstFireTimeUtc),
                _nextFireTimeUtc,
                Key
            );

            return _nextFireTimeUtc;
        }

        /// <inheritdoc />
        public TimeSpan RepeatInterval { get; }

        /// <inheritdoc />
        public TimeZoneInfo TimeZone { get; }

        /// <inheritdoc />
        public long TimesTriggered { get; private set; }
    }
}
