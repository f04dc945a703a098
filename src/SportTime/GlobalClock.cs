/*
 * Acts as a static facade over one Clock that the static constructor creates and every caller
 * shares; the private constructor prevents instances. Setting or resetting it here shifts every
 * reader of ClockInstance, including RunningClock objects built with the default flag.
 */
using System;

namespace BRARETEC.SportTime
{
    public sealed class GlobalClock
    {

        public static Clock ClockInstance { get; }

        static GlobalClock()
        {
            ClockInstance = new Clock();
        }

        private GlobalClock()
        {

        }

        /// <summary>
        /// This is the offset the shared clock subtracts from the computer time.
        /// </summary>
        public static SportTime TimeDifferenceToComputerClock => ClockInstance.TimeDifferenceToComputerClock;
        public static DateTime CurrentDateTime => ClockInstance.CurrentTime.DateTime;
        public static SportTime CurrentTime => ClockInstance.CurrentTime;

        public static void Set(SportTime syncTime)
        {
            ClockInstance.Set(syncTime);
        }

        public static void Set(DateTime syncTime)
        {
            ClockInstance.Set(syncTime);
        }

        public static void Reset()
        {
            ClockInstance.Reset();
        }

    }
}
