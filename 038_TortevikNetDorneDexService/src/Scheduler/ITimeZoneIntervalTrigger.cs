/*
 * A Quartz mutable trigger that also exposes a repeat interval and a time zone.
 */
using System;
using Quartz.Spi;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    public interface ITimeZoneIntervalTrigger : IMutableTrigger
    {
        TimeSpan RepeatInterval { get; }

        TimeZoneInfo TimeZone { get; }
    }
}
