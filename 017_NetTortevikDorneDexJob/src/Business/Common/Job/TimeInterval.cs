/*
 * Holds an optional time-of-day window and tests whether a moment falls inside it. Either bound
 * may be null, which leaves that side open. When both are set, the constructor and both setters
 * reject a pair whose begin is not strictly earlier than its end, so a window cannot wrap past
 * midnight. The setters raise PropertyChanged only when the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Tools;


using TimeOfDay = Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.Time;


namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
  /// <summary>
  /// Represents the current time interval.
  /// </summary>
  public class TimeInterval : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public TimeInterval()
    {}

    public TimeInterval(TimeOfDay? beginAt, TimeOfDay? endAt)
    {
      InvalidOperationException exception;
      if (!ValidateInterval(beginAt, endAt, out exception))
        throw exception;
      BeginAt = beginAt;
      EndAt = endAt;
    }

    #region Props

    /// <summary>
    /// Gets or sets a beginning of the interval.
    /// </summary>
    [XmlAttribute("BeginAt")]
    public TimeOfDay? BeginAt
    {
      get { return _beginAt; }
      set
      {
        if (_beginAt != value)
        {
          InvalidOperationException exception;
          // The new value is checked against the current EndAt before it is stored. To move
          // 08:00–10:00 to 12:00–14:00, set EndAt first; setting BeginAt to 12:00 first throws
          // because 12:00 is not before 10:00.
          if (!ValidateInterval(value, _endAt, out exception))
            throw exception;
          _beginAt = value;
          RaisePropertyChanged("BeginAt");
        }
      }
    }

    /// <summary>
    /// Gets or sets the end of the interval.
    /// </summary>
    [XmlAttribute("EndAt")]
    public TimeOfDay? EndAt
    {
      get { return _endAt; }
      set
      {
        if (_endAt != value)
        {
          InvalidOperationException exception;
          if (!ValidateInterval(_beginAt, value, out exception))
            throw exception;
          _endAt = value;
          RaisePropertyChanged("EndAt");
        }
      }
    }

    #endregion

    #region Operations

    public bool InInterval(DateTime time)
    {
      var beginAt = BeginAt;
      var endAt = EndAt;

      if (!beginAt.HasValue && !endAt.HasValue)
        return true;

      // Only hours, minutes and seconds are passed, so fractions of a second are dropped. Both
      // bounds are inclusive, since the checks below use >= and <=.
      var timeOfDay = TimeOfDay.New(time.Hour, time.Minute, time.Second);

      if (!endAt.HasValue)
        return timeOfDay >= beginAt.Value;

      if (!beginAt.HasValue)
        return timeOfDay <= endAt.Value;

      return timeOfDay >= beginAt.Value && timeOfDay <= endAt.Value;
    }

    private static bool ValidateInterval(TimeOfDay? beginAt, TimeOfDay? endAt, out InvalidOperationException exception)
    {
      if (!beginAt.HasValue || !endAt.HasValue)
      {
        exception = null;
        return true;
      }
      // The comparison is strict, so equal bounds such as 09:00–09:00 are invalid.
      bool result = beginAt.Value < endAt.Value;
      exception = result ? null : new InvalidOperationException(Strings.Job_InvalidTimeIntervalError);
      return result;
    }

    #endregion

    private TimeOfDay? _beginAt;
    private TimeOfDay? _endAt;


    protected void RaisePropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
