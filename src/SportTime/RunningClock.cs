using System;
using System.Timers;

namespace BRARETEC.SportTime
{
    public class RunningClock : SimpleBindableBase, IDisposable
    {
        #region Member

        private Timer _tickTimer;

        private Clock _clock;
        private SportTime _currentTimeTenths;
        private String _currentTimeTenthsFormatted;
        private SportTime _currentTimeSeconds;
        private String _currentTimeSecondsFormatted;

        #endregion Member

        public RunningClock(bool useGlobalClock = true)
        {
            if (useGlobalClock)
            {
                this.Clock = GlobalClock.ClockInstance;
            }
            else
            {
                this.Clock = new Clock();
            }

            CurrentTimeTenths = this.Clock.CurrentTime.PrecisionTenth;
            CurrentTimeSeconds = CurrentTimeTenths.PrecisionSecond;

            // Polls every 10 ms and raises the change events only when the tenth changes, so a
            // tenth is reported at most about 10 ms late.
            TickTimer = new Timer(10);
            TickTimer.Elapsed += TickTimer_Elapsed;
            TickTimer.Start();
        }


        public event EventHandler<SportTimeChangedEventArgs> CurrentTimeTenthsChanged;
        public event EventHandler<SportTimeChangedEventArgs> CurrentTimeSecondsChanged;

        protected void OnCurrentTimeTenthsChanged()
        {
            var eventArgs = new SportTimeChangedEventArgs()
            {
                Time = CurrentTimeTenths
            };

            // BeginInvoke runs each handler on a thread pool thread without waiting for it, so
            // handlers must not rely on the timer thread or on call order. BeginInvoke needs a
            // delegate with a single target, hence one call per handler of the invocation list.
            // BeginInvoke on a delegate is not supported on .NET Core and later.
            foreach (EventHandler<SportTimeChangedEventArgs> handler in CurrentTimeTenthsChanged?.GetInvocationList() ?? new Delegate[0])
                handler.BeginInvoke(null, eventArgs, null, null);
        }

        protected void OnCurrentTimeSecondsChanged()
        {
            var eventArgs = new SportTimeChangedEventArgs()
            {
                Time = CurrentTimeSeconds
            };

            foreach (EventHandler<SportTimeChangedEventArgs> handler in CurrentTimeSecondsChanged?.GetInvocationList() ?? new Delegate[0])
                handler.BeginInvoke(null, eventArgs, null, null);
        }

        /// <summary>
        /// Runs on a timer thread; property change notifications are raised from there.
        /// </summary>
        private void TickTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var currentTimeTenths = this.Clock.CurrentTime.PrecisionTenth;
            if (CurrentTimeTenths != currentTimeTenths)
            {
                CurrentTimeTenths = currentTimeTenths;
                OnCurrentTimeTenthsChanged();

                // The seconds value is only checked when the tenth has changed, since a new second
                // always starts with a new tenth.
                var currentTimeSeconds = currentTimeTenths.PrecisionSecond;
                if (CurrentTimeSeconds != currentTimeSeconds)
                {
                    CurrentTimeSeconds = currentTimeSeconds;
                    OnCurrentTimeSecondsChanged();
                }
            }
        }


        /// <summary> Timer, die die Zeit aktualisiert </summary>
        public Timer TickTimer
        {
            get { return _tickTimer; }
            protected set { this.SetProperty(ref _tickTimer, value); }
        }

        /// <summary> Uhr, die die angezeigte Zeit bereitstellt</summary>
        public Clock Clock {
            get { return _clock; }
            protected set { this.SetProperty(ref _clock, value); }
        }

        /// <summary> Anzeige der aktuellen Uhrzeit auf Zehntel </summary>
        public SportTime CurrentTimeTenths {
            get { return _currentTimeTenths; }
            protected set
            {
                if (this.SetProperty(ref _currentTimeTenths, value))
                {
                    // A null time shows as an empty string, not null.
                    CurrentTimeTenthsFormatted = value?.ToTimeOfDayString(Precision.t) ?? "";
                }
            }
        }

        /// <summary> Formatierte Anzeige der aktuellen Uhrzeit auf Zehntel </summary>
        public String CurrentTimeTenthsFormatted
        {
            get { return _currentTimeTenthsFormatted; }
            protected set { this.SetProperty(ref _currentTimeTenthsFormatted, value); }
        }

        /// <summary> Anzeige der aktuellen Uhrzeit auf Sekunden </summary>
        public SportTime CurrentTimeSeconds
        {
            get { return _currentTimeSeconds; }
            protected set
            {
                if (this.SetProperty(ref _currentTimeSeconds, value))
                {
                    CurrentTimeSecondsFormatted = value?.ToTimeOfDayString(Precision.s) ?? "";
                }
            }
        }

        /// <summary> Formatierte Anzeige der aktuellen Uhrzeit auf Sekunden </summary>
        public String CurrentTimeSecondsFormatted
        {
            get { return _currentTimeSecondsFormatted; }
            protected set { this.SetProperty(ref _currentTimeSecondsFormatted, value); }
        }

        #region IDisposable Support

        /// <summary>
        /// Stopping before Dispose keeps further ticks from starting; an Elapsed handler that is
        /// already running may still finish afterwards.
        /// </summary>
        public void Dispose()
        {
            _tickTimer?.Stop();
            _tickTimer?.Dispose();
        }

        #endregion
    }

    public class SportTimeChangedEventArgs: EventArgs
    {
        public SportTime Time { get; set; }
    }
}
