/*
 * Specifies SportTime and the clocks built on it. Parsing accepts clock strings, seconds strings,
 * digit strings without separators and TypeConverter text, and any invalid input yields
 * SportTime.Zero. Formatting is driven by a Precision value: s gives whole seconds, t tenths, h
 * hundredths and th thousandths. Formats may drop leading fields, add signs, pad or label units.
 * Arithmetic treats a null operand as zero and reduces results to a precision, either truncating
 * toward zero or rounding away from it. Clock and GlobalClock keep an offset to the computer
 * clock. RunningTimeGenerator and RunningClock raise tenth-second notifications on other threads,
 * which the tests await with timeouts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Xunit;

namespace BRARETEC.SportTime.Tests
{
    public class SportTimeParsingTests
    {
        [Fact]
        public void ParsesClockStrings()
        {
            // m:ss.ff gives 60 + 2.34 = 62.34 s; the last argument compares the doubles to 7
            // decimal places.
            Assert.Equal(62.34, SportTime.Parse("1:02.34").TotalSeconds, 7);
            Assert.Equal(-62.34, SportTime.Parse("-1:02.34").TotalSeconds, 7);
            // A leading "d." field counts days as in TimeSpan. "25:00:00" shows hours are not
            // capped at 23.
            Assert.Equal(new TimeSpan(1, 2, 3, 4), SportTime.Parse("1.02:03:04").BaseSpan);
            Assert.Equal(new TimeSpan(25, 0, 0), SportTime.Parse("25:00:00").BaseSpan);

            var culture = Thread.CurrentThread.CurrentCulture;
            // The de-DE culture uses a comma as its decimal separator, and the padding spaces are
            // trimmed. The finally block restores the thread's culture so later tests on this
            // thread parse as before.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(62.34, SportTime.Parse(" 1:02,34 ").TotalSeconds, 7);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SecondsStringRefusedByClockPatternIsReadAsSeconds()
        {
            // 75 cannot be a minutes field here, so the text falls through to seconds: 75.123 s.
            Assert.Equal(75.123, SportTime.Parse("75.123").TotalSeconds, 7);
            Assert.Equal(-5.43, SportTime.ParseSecondsString("-5.43").TotalSeconds, 7);
        }

        [Fact]
        public void ParsesUnformattedDigitsInVariableAndFixedFormat()
        {
            // With Precision.t the last digit is tenths: 12223 splits into 12 minutes, 22 seconds
            // and 3 tenths. In the fixed format the digits before the tenth stay as 1222 whole
            // seconds instead.
            Assert.Equal(new TimeSpan(0, 0, 12, 22, 300), SportTime.ParseUnformatted("12223", Precision.t).BaseSpan);
            Assert.Equal(new TimeSpan(0, 0, 0, 1222, 300), SportTime.ParseUnformatted("12223", Precision.t, TimeFormat.SecondsMinutesHoursFixed).BaseSpan);
            // Text that already has a sign and separators is accepted too, and the minus negates
            // the whole value.
            Assert.Equal(new TimeSpan(0, 0, 12, 22, 300).Negate(), SportTime.ParseUnformatted("-12:22.3", Precision.t).BaseSpan);
            Assert.Equal(TimeSpan.Zero, SportTime.ParseUnformatted("", Precision.t).BaseSpan);
            // With Precision.tenthousandth the last four digits form the fraction, and the
            // expected span is 1:23.456.
            Assert.Equal(new TimeSpan(0, 0, 1, 23, 456), SportTime.ParseUnformatted("1234567", Precision.tenthousandth).BaseSpan);
        }

        [Fact]
        public void InvalidTextGivesZero()
        {
            // The plain and checked parsers never throw on bad text, including null, letters, five
            // colon fields, and a clock string passed to the seconds-only parser; all return Zero.
            Assert.Equal(SportTime.Zero, SportTime.Parse(""));
            Assert.Equal(SportTime.Zero, SportTime.Parse(null));
            Assert.Equal(SportTime.Zero, SportTime.Parse("abc"));
            Assert.Equal(SportTime.Zero, SportTime.ParseFormattedChecked("1:2:3:4:5"));
            Assert.Equal(SportTime.Zero, SportTime.ParseSecondsStringChecked("1:02"));
        }

        [Fact]
        public void TypeConverterEditsSportTimeAsText()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(SportTime));

            var time = (SportTime)converter.ConvertFromString("1:02.34");
            Assert.Equal(62.34, time.TotalSeconds, 7);
            // The converter's string form parses back to an equal value, so a property grid can
            // round-trip what it displays.
            Assert.Equal(time, converter.ConvertFromString(converter.ConvertToString(time)));
            Assert.Equal(SportTime.Zero, converter.ConvertFromString("no time"));
        }
    }

    public class SportTimeFormattingTests
    {
        private static readonly SportTime Race = SportTime.FromSeconds(62.34);
        /// <summary>
        /// Arguments run days, hours, minutes, seconds, milliseconds, so this is 13:05:09.250.
        /// </summary>
        private static readonly SportTime Day = new SportTime(0, 13, 5, 9, 250);

        [Fact]
        public void ToStringShowsFullPrecisionWithMinusOnly()
        {
            // ToString keeps all seven tick digits, omits zero hours and shows a sign only when
            // negative.
            Assert.Equal("1:02.3400000", Race.ToString());
            Assert.Equal("-1:02.3400000", Race.Negate().ToString());
        }

        [Fact]
        public void FormattedStringDropsLeadingFieldsAndSignsOnRequest()
        {
            // The flag adds "+" to positive values but not to Zero, while a minus is shown either
            // way. Leading fields that are zero are dropped: 3723 s becomes 1:02:03 and 5 s
            // becomes just "5".
            Assert.Equal("+1:02.34", Race.ToFormattedString(Precision.h, true));
            Assert.Equal("1:02.34", Race.ToFormattedString(Precision.h, false));
            Assert.Equal("-1:02.3", Race.Negate().ToFormattedString(Precision.t, false));
            Assert.Equal("0.0", SportTime.Zero.ToFormattedString(Precision.t, true));
            Assert.Equal("1:02:03", SportTime.FromSeconds(3723).ToFormattedString(Precision.s, false));
            Assert.Equal("5", SportTime.FromSeconds(5).ToFormattedString(Precision.s, false));
        }

        [Fact]
        public void TimeOfDayAndFullStrings()
        {
            Assert.Equal("13:05:09.2", Day.ToTimeOfDayString(Precision.t));
            Assert.Equal("13:05:09", Day.ToTimeOfDayString(Precision.s));
            // Days are folded into the hour field, so 1 day 2 h shows as 26, and every field is
            // padded to two digits.
            Assert.Equal("26:03:04", new SportTime(1, 2, 3, 4, 0).ToFullString(Precision.s));
            Assert.Equal("00:01:02.340", Race.ToFullString(Precision.th));
        }

        [Fact]
        public void GetFormattedStringVariableAndFixed()
        {
            Assert.Equal("1:02.34", Race.GetFormattedString(Precision.h));
            // The fixed format pads to hh:mm:ss; OnlySeconds puts all 62.34 s before the given
            // separator, cut to tenths.
            Assert.Equal("00:01:02.34", Race.GetFormattedString(Precision.h, TimeFormat.SecondsMinutesHoursFixed));
            Assert.Equal("62,3", Race.GetFormattedString(Precision.t, ",", TimeFormat.OnlySeconds));
            Assert.Equal("13:05:09.250", Day.GetFormattedString(Precision.th));
            Assert.Equal("-1:02.3", Race.Negate().GetFormattedString(Precision.t, true));
            Assert.Equal("1:02.3400", Race.GetFormattedString(Precision.tenthousandth));
        }

        [Fact]
        public void AlgeTimeStringIsPaddedOrCutToFourDigits()
        {
            // This form always shows four fraction digits. Tenths are padded with zeros, and
            // .1234567 is cut to .1234, not rounded to .1235.
            Assert.Equal("13:05:09.2000", Day.ToAlgeTimeStrimg(Precision.t));
            Assert.Equal("13:05:09.1234", SportTime.FromTicks(new TimeSpan(13, 5, 9).Ticks + 1234567).ToAlgeTimeStrimg(Precision.p1_10000000));
        }

        [Fact]
        public void MinutesHoursAndLabeledForms()
        {
            // Seconds are not zero-padded here (245.4 s → 4:5.4); without a precision the fraction
            // is dropped.
            Assert.Equal("4:5.4", SportTime.FromSeconds(245.4).ToMinutesSecondsString(Precision.t));
            Assert.Equal("4:5", SportTime.FromSeconds(245.4).ToMinutesSecondsString());
            Assert.Equal("62.34", Race.ToSecondsString(Precision.h));
            Assert.Equal("1:02", SportTime.FromSeconds(3723).ToHoursMinutesString());
            // The shortened form leaves out leading zero units: 63 s → 1m03s, 5 s → 5s.
            Assert.Equal("1h02m03s", SportTime.FromSeconds(3723).ToHoursMinutesSecondsLabeled());
            Assert.Equal("1h02m03s", SportTime.FromSeconds(3723).ToHoursMinutesSecondsShortenedAndLabeledString());
            Assert.Equal("1m03s", SportTime.FromSeconds(63).ToHoursMinutesSecondsShortenedAndLabeledString());
            Assert.Equal("5s", SportTime.FromSeconds(5).ToHoursMinutesSecondsShortenedAndLabeledString());
            Assert.Equal("+1:02.3", Race.ToDiffernceString("1:02.3"));
        }
    }

    public class SportTimeArithmeticTests
    {
        [Fact]
        public void NullOperandCountsAsZero()
        {
            SportTime five = SportTime.FromSeconds(5);
            // A null on either side acts as zero, so null − 5 gives −5.
            Assert.Equal(five, five + null);
            Assert.Equal(five, null + five);
            Assert.Equal(five.Negate(), null - five);
            Assert.Equal(five, five - null);
            Assert.Equal(SportTime.FromSeconds(3), five - SportTime.FromSeconds(2));
        }

        [Fact]
        public void RoundUpAndTruncateWorkOnTheMagnitude()
        {
            // RoundUp moves away from zero (−1.21 → −1.3) and Truncate moves toward it (−1.29 →
            // −1.2). A value already on the precision stays as it is.
            Assert.Equal(SportTime.FromSeconds(-1.3), SportTime.FromSeconds(-1.21).RoundUp(Precision.t));
            Assert.Equal(SportTime.FromSeconds(-1.2), SportTime.FromSeconds(-1.29).Truncate(Precision.t));
            Assert.Equal(SportTime.FromSeconds(1.3), SportTime.FromSeconds(1.21).RoundUp(Precision.t));
            Assert.Equal(SportTime.FromSeconds(1.2), SportTime.FromSeconds(1.2).RoundUp(Precision.t));
            Assert.Equal(SportTime.FromSeconds(1), SportTime.FromSeconds(1.99).PrecisionSecond);
        }

        [Fact]
        public void AddAndSubtractReduceToPrecision()
        {
            SportTime a = SportTime.FromSeconds(1.25), b = SportTime.FromSeconds(2.11);
            // The exact result is reduced, not the operands. 2.11 − 1.25 = 0.86 becomes 0.8,
            // whereas truncated operands would give 2.1 − 1.2 = 0.9. Likewise 3.36 becomes 3.3, or
            // 3.4 when rounding up, and −0.86 rounds up to −0.9.
            Assert.Equal(SportTime.FromSeconds(3.3), a.Add(b, Precision.t));
            Assert.Equal(SportTime.FromSeconds(3.4), SportTime.Add(a, b, Precision.t, Rounding.RoundUp));
            Assert.Equal(SportTime.FromSeconds(0.8), b.Subtract(a, Precision.t));
            Assert.Equal(SportTime.FromSeconds(-0.9), SportTime.Subtract(a, b, Precision.t, Rounding.RoundUp));
        }

        [Fact]
        public void MultiplyAndDivide()
        {
            // Division by zero returns Zero instead of throwing.
            Assert.Equal(SportTime.Zero, SportTime.FromSeconds(5).Divide(0));
            Assert.Equal(SportTime.FromSeconds(2.5), SportTime.FromSeconds(5).Divide(2));
            Assert.Equal(SportTime.FromSeconds(15), SportTime.FromSeconds(5).Multiply(3));
        }

        [Fact]
        public void OrderingAndEquality()
        {
            SportTime small = SportTime.FromSeconds(1), big = SportTime.FromSeconds(2);
            Assert.True(small < big && big > small && small <= small.Copy() && big >= small);
            Assert.True(small == SportTime.FromSeconds(1));
            // The == operator handles null on either side, and CompareTo ranks every value above
            // null.
            Assert.False(small == null);
            Assert.True((SportTime)null == null);
            Assert.True(small.Equals((object)SportTime.FromSeconds(1)));
            Assert.Equal(1, small.CompareTo(null));
            var list = new List<SportTime> { big, SportTime.FromSeconds(-1), small };
            // Sort relies on CompareTo, so negative times come first.
            list.Sort();
            Assert.Equal(new[] { SportTime.FromSeconds(-1), small, big }, list);
        }
    }

    public class ClockTests
    {
        [Fact]
        public void ClockRunsFromTheTimeItWasSetTo()
        {
            var clock = new Clock();
            // Set stores the offset to the computer clock, so CurrentTime afterwards is 10 h plus
            // the few seconds the test may take. Reset clears that offset.
            clock.Set(new SportTime(10, 0, 0));
            Assert.InRange(clock.CurrentTime.TotalSeconds, 36000, 36005);
            clock.Reset();
            Assert.Equal(SportTime.Zero, clock.TimeDifferenceToComputerClock);
        }

        [Fact]
        public void GlobalClockIsSharedAndResets()
        {
            try
            {
                GlobalClock.Set(new SportTime(10, 0, 0));
                Assert.InRange(GlobalClock.ClockInstance.CurrentTime.TotalSeconds, 36000, 36005);
                Assert.Equal(10, GlobalClock.CurrentDateTime.Hour);
            }
            finally
            {
                // GlobalClock is static and shared, so the finally block resets it even when an
                // assertion fails, keeping other tests on the computer time.
                GlobalClock.Reset();
            }
            Assert.Equal(SportTime.Zero, GlobalClock.TimeDifferenceToComputerClock);
        }

        [Fact]
        public void RunningTimeGeneratorTicksTenthsFromTheOffset()
        {
            var generator = new RunningTimeGenerator();
            var ticks = new List<SportTime>();
            var second = new ManualResetEventSlim();
            generator.Tick += t =>
            {
                // Tick arrives on a timer thread, so the list is locked; the event lets the test
                // wait for the second tick.
                lock (ticks)
                {
                    ticks.Add(t.Copy());
                    if (ticks.Count == 2) second.Set();
                }
            };

            generator.Start(SportTime.FromSeconds(12.34));
            // ticks[0] is read without waiting, so Start raises the first tick before returning,
            // with 12.34 cut to tenths.
            Assert.Equal(SportTime.FromSeconds(12.3), ticks[0]);
            Assert.True(second.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(SportTime.FromSeconds(12.4), ticks[1]);

            // A second Start counts from its own offset at the normal rate.
            Thread.Sleep(1000);
            // A restart from Zero after a second of running must not carry the earlier elapsed
            // time. After 0.3 s the running time is still under 0.8.
            generator.Start(SportTime.Zero);
            Thread.Sleep(300);
            Assert.True(generator.RunningTime < SportTime.FromSeconds(0.8));

            generator.Stop();
            Assert.False(generator.IsRunning);
            Assert.Equal(SportTime.Zero, generator.RunningTime);
        }

        [Fact]
        public void RunningClockNotifiesTenthsOfItsClock()
        {
            // The using block disposes the running clock even when an assertion fails.
            using (var running = new RunningClock(false))
            {
                var names = new List<string>();
                var formatted = new ManualResetEventSlim();
                running.PropertyChanged += (s, e) =>
                {
                    lock (names) names.Add(e.PropertyName);
                    // The event is set only once the time reaches 10 h, so notifications raised
                    // before the Set call do not count.
                    if (e.PropertyName == nameof(RunningClock.CurrentTimeTenthsFormatted) && running.CurrentTimeTenths.TotalHours >= 10)
                        formatted.Set();
                };

                running.Clock.Set(new SportTime(10, 0, 0));

                Assert.True(formatted.Wait(TimeSpan.FromSeconds(10)));
                lock (names) Assert.Contains(nameof(RunningClock.CurrentTimeTenths), names);
                // Within the 10 s wait the formatted tenths must read 10:00:0x.x.
                Assert.Matches(@"^10:00:0\d\.\d$", running.CurrentTimeTenthsFormatted);
            }
        }

        [Fact]
        public void RunningClockServesEveryHandlerAndKeepsCounting()
        {
            using (var running = new RunningClock(false))
            {
                var first = new ManualResetEventSlim();
                var second = new ManualResetEventSlim();
                running.CurrentTimeTenthsChanged += (s, e) => first.Set();
                // Two subscribers are both signalled, so every handler attached to the event is
                // invoked, not just the first.
                running.CurrentTimeTenthsChanged += (s, e) => second.Set();

                Assert.True(first.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(second.Wait(TimeSpan.FromSeconds(10)));

                running.Clock.Set(new SportTime(11, 0, 0));
                // SpinUntil's result is ignored; the assertion that follows checks the hour itself
                // after at most 10 s.
                SpinWait.SpinUntil(() => running.CurrentTimeSeconds.TotalHours >= 11, TimeSpan.FromSeconds(10));
                Assert.Equal(11, (int)running.CurrentTimeSeconds.TotalHours);
            }
        }
    }
}
