/*
 * Counts Value down by one on each tick of a System.Threading.Timer, starting from a given value.
 * When Value is already zero, the next tick stops the timer.
 */
using System;
using System.Threading;
using DorneDex.App.Context.Model.Common;


namespace DorneDex.App.Context.Model.Threading
{
    public class CountdownTimerModel : DataModel
    {
        /// <summary>
        /// Any running timer is disposed first, so calling Start again restarts the count. Example:
        /// Start(0s, 1s, 3) sets Value to 3, and ticks at 0, 1 and 2 seconds lower it to 2, 1 and
        /// 0. The tick at 3 seconds stops the timer.
        /// </summary>
        public void Start(TimeSpan dueTime, TimeSpan period, int value)
        {
            if (value <= 0)
            {
                throw new ArgumentException("Value must be greater than zero.", nameof(value));
            }

            _timer?.Dispose();

            Value = value;

            _timer = new Timer(OnTimer, this, dueTime, period);
        }

        public void Stop()
        {
            _timer?.Dispose();

            _timer = null;
        }

        private static void OnTimer(object state)
        {
            if (state is CountdownTimerModel model)
            {
                // Ticks run on thread-pool threads, so Value change notifications are raised off
                // the calling thread.
                if (model.Value <= 0)
                {
                    model.Stop();

                    return;
                }

                model.Value--;
            }
        }

        public int Value
        {
            get => _value;
            private set
            {
                if (_value != value)
                {
                    RaisePropertyChanging(nameof(Value));

                    _value = value;

                    RaisePropertyChanged(nameof(Value));
                }
            }
        }

        private Timer _timer;

        private int _value;
    }
}
