/*
 * Provides a time source kept as a fixed offset from the computer clock, so it keeps running after
 * it is synchronized.
 */
using System;

namespace BRARETEC.SportTime
{
    public class Clock
    {
        public SportTime TimeDifferenceToComputerClock;

        public Clock()
        {
            TimeDifferenceToComputerClock = SportTime.Zero;
        }

        public DateTime CurrentDateTime => CurrentTime.DateTime;

        public SportTime CurrentTime { get {
                return SportTime.Now - TimeDifferenceToComputerClock;
            } }

        /// <summary>
        /// Stores how far the computer clock is ahead. For example, Set(10:00:00) while the
        /// computer reads 10:00:05 stores 5 s, which CurrentTime then subtracts on every read.
        /// </summary>
        public void Set(SportTime syncTime)
        {
            TimeDifferenceToComputerClock = SportTime.Now - syncTime;
        }

        public void Set(DateTime syncTime)
        {
            Set(SportTime.FromDateTime(syncTime));
        }

        public void Reset()
        {
            TimeDifferenceToComputerClock = SportTime.Zero;
        }
    }
}
