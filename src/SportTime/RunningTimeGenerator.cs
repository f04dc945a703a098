using System;
using System.Timers;

namespace BRARETEC.SportTime
{
    /// <summary>
    /// Counts up in tenths from a start offset, driven by a Stopwatch and checked every 10 ms by a
    /// timer.
    /// </summary>
    public class RunningTimeGenerator
    {
        #region Member

        private Timer _tickTimer;
        private System.Diagnostics.Stopwatch _stopwatch;

        private TimeSpan _nextTickSpan;
        private readonly TimeSpan _tickIncrementSpan;
        #endregion Member

        public SportTime OffsetTime { get; private set; }
        public SportTime RunningTime { get; private set; }
        public bool IsRunning { get; private set; }

        public event Action<SportTime> Tick;

        public RunningTimeGenerator()
        {
            _stopwatch = new System.Diagnostics.Stopwatch();
            _tickIncrementSpan = TimeSpan.FromMilliseconds(100d);

            _tickTimer = new Timer(10);
            _tickTimer.Elapsed += TickTimer_Elapsed;
        }

        private void TickTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Advances at most one tenth per timer event, so after a delay of several tenths the
            // count catches up over the following events rather than all at once. Events that
            // overlap on pool threads take their turn.
            lock (_tickTimer)
            {
                if (_stopwatch.Elapsed >= _nextTickSpan)
                {
                    _nextTickSpan += _tickIncrementSpan;

                    // Changes RunningTime in place, so the same instance is handed to every Tick
                    // handler.
                    RunningTime.AddTenthInternal();

                    Tick?.Invoke(RunningTime);
                }
            }
        }

        /// <summary>
        /// Calling Start while running restarts the stopwatch and the count from the new offset.
        /// </summary>
        public void Start(SportTime offset)
        {
            _tickTimer.Stop();

            // Falls offset leer ist -> Setze auf 0 zurück
            if (offset == null)
            {
                offset = SportTime.Zero;
            }

            // The first tick falls on the next whole tenth of the offset. Example: offset 12.34 s
            // leaves 0.04 s, so the first tick comes after 0.06 s and shows 12.4.
            var offsetTickRemainder = offset - offset.PrecisionTenth;
            var nextTickTime = new SportTime(_tickIncrementSpan) - offsetTickRemainder;

            _stopwatch.Restart();
            // On an exact tenth the remainder is zero, so the first tick comes after a full tenth.
            _nextTickSpan = nextTickTime.Ticks > 0 ? nextTickTime.BaseSpan : _tickIncrementSpan;
            OffsetTime = offset;
            RunningTime = OffsetTime.PrecisionTenth;

            _tickTimer.Start();
            IsRunning = true;

            // Event only call if there is someone who has subscirbed to it.
            Tick?.Invoke(RunningTime);
        }

        public void Stop()
        {
            _tickTimer.Stop();
            _stopwatch.Reset();
            IsRunning = false;
            RunningTime = SportTime.Zero;
            OffsetTime = SportTime.Zero;
        }
    }
}
