using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace BRARETEC.SportTime {
	/// <summary>
	/// Represents a time precise to seconds or fractional seconds.
	/// Time represents times of the day, time intervals and a component of a date. The Time's sign depends on the direction in time. 
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(SportTimeTypeConverter))]
	public class SportTime : ICloneable, IComparable, IFormattable, IEquatable<SportTime> {
		/// <summary>
		/// Seperator for hours and minutes used in string formats.
		/// </summary>
		public const string ConstSeperatorHoursMinutes = ":";
		/// <summary>
		/// Seperator for minutes and seconds used in string formats.
		/// </summary>
		public const string ConstSeperatorMinutesSeconds = ":";
		/// <summary>
		/// Seperator for ruund seconds and decimal seconds used in string formats.
		/// </summary>
		public const string ConstSeperatorSecondsFractions = ".";

		/// <summary>
		/// Represents the internal timespan 7 used as time interval and Time representation.
		/// </summary>
		private const int TIMESPAN_SIZE = 7;
		/// <summary>
		/// The internal timespan 7 used as time interval and Time representation.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[Newtonsoft.Json.JsonIgnore]
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public TimeSpan BaseSpan { get; set; }

		/// <summary>
		/// Initializes a new instance of the Time class from a valid  string
		/// </summary>
		/// <param name="time">
		/// A valid string representing a Time
		/// </param>
		public SportTime(string time) {
			this.BaseSpan = Parse(time).BaseSpan;
		}

		/// <summary>
		/// Initializes a new instance of the Time class with a length of zero.
		/// </summary>
		public SportTime() {
			this.BaseSpan = new TimeSpan();
		}

		/// <summary>
		/// Initializes a new instance of the Time class from a valid TimeSpan.
		/// </summary>
		/// <param name="span">
		/// A valid "TimeSpan"
		/// </param>
		public SportTime(TimeSpan span) {
			this.BaseSpan = span;
		}


		/// <summary>
		/// Initializes a new instance of the Time class based on the time of day of a DateTime
		/// </summary>
		/// <param name="dt">
		/// valid date and time
		/// </param>
		public SportTime(DateTime dt)
			: this(dt.TimeOfDay) { }

		/// <summary>
		/// Initializes a new instance of the Time class based on a Tick Count
		/// </summary>
		/// <param name="ticks">
		/// valid Tick count
		/// </param>
		public SportTime(long ticks) {
			this.BaseSpan = new TimeSpan(ticks);
		}


		/// <summary>
		/// Initializes a new instance of the SportTime class based on a milliseconds count
		/// </summary>
		/// <param name="milliseconds">
		/// valid milliseconds count (1000ms = 1sec)
		/// </param>
		public SportTime(double milliseconds) {
			this.BaseSpan = TimeSpan.FromMilliseconds(milliseconds);
		}


		/// <summary>
		/// Initializes a new instance of the Time class based on hours, minutes and seconds (which are assmende to have a positive sign)
		/// </summary>
		/// <param name="hours">
		/// any count of hours >= 0
		/// </param>
		/// <param name="minutes">
		/// any count of minutes >= 0
		/// </param>
		/// <param name="seconds">
		/// any count of seconds >= 0
		/// </param>
		public SportTime(int hours, int minutes, int seconds) {
			this.BaseSpan = new TimeSpan(hours, minutes, seconds);
		}

		/// <summary>
		/// Initializes a new instance of the Time class to a specified hours, minutes, seconds and milliseconds (which are assmende to have a positive sign)
		/// </summary>
		/// <param name="hours">
		/// any count of hours >= 0
		/// </param>
		/// <param name="minutes">
		/// any count of minutes >= 0
		/// </param>
		/// <param name="seconds">
		/// any count of seconds >= 0
		/// </param>
		/// <param name="milliseconds">
		/// any count of milliseconds >= 0
		/// </param>
		public SportTime(int hours, int minutes, int seconds, int milliseconds) {
			this.BaseSpan = new TimeSpan(0, hours, minutes, seconds, milliseconds);
		}


		/// <summary>
		/// Initializes a new instance of the Time class based on days, hours, minutes, seconds and milliseconds
		/// </summary>
		/// <param name="days">
		/// any count of days >= 0
		/// </param>
		/// <param name="hours">
		/// any count of hours >= 0
		/// </param>
		/// <param name="minutes">
		/// any count of minutes >= 0
		/// </param>
		/// <param name="seconds">
		/// any count of seconds >= 0
		/// </param>
		/// <param name="milliseconds">
		/// any count of milliseconds >= 0
		/// </param>
		public SportTime(int days, int hours, int minutes, int seconds, int milliseconds) {
			this.BaseSpan = new TimeSpan(days, hours, minutes, seconds, milliseconds);
		}

		/// <summary>
		/// Converts the number of Hours to the equivalent SportTime
		/// </summary>
		/// <param name="hours">
		/// number of Hours (positive or negative)
		/// </param>
		/// <returns>
		/// IMPORTANT: Converts a number which is concidered to be in Time units!
		/// </returns>
		public static SportTime FromHours(double hours) {
			return new SportTime(TimeSpan.FromHours(hours));
		}

		/// <summary>
		/// Converts the number of Minutes to the equivalent SportTime
		/// </summary>
		/// <param name="minutes">
		/// number of Minutes (positive or negative)
		/// </param>
		/// <returns>
		/// SportTime
		/// </returns> 
		/// <returns>
		/// IMPORTANT: Converts a number which is concidered to be in SportTime units!
		/// </returns>
		public static SportTime FromMinutes(double minutes) {
			return new SportTime(TimeSpan.FromMinutes(minutes));
		}

		/// <summary>
		/// Converts the number of Seconds to the equivalent SportTime
		/// </summary>
		/// <param name="seconds">
		/// number of Seconds (positive or negative)
		/// </param>
		/// <returns>
		/// SportTime
		/// </returns> 
		/// <returns>
		/// IMPORTANT: Converts a number which is concidered to be in SportTime units!
		/// </returns>
		public static SportTime FromSeconds(double seconds) {
			return new SportTime(TimeSpan.FromSeconds(seconds));
		}

		/// <summary>
		/// Converts the number of Milliseconds to the equivalent SportTime
		/// </summary>
		/// <param name="milliseconds">
		/// number of Milliseconds (positive or negative)
		/// </param>
		/// <returns>
		/// SportTime
		/// </returns> 
		/// <returns>
		/// IMPORTANT: Converts a number which is concidered to be in SportTime units!
		/// </returns>
		public static SportTime FromMilliseconds(double milliseconds) {
			return new SportTime(TimeSpan.FromMilliseconds(milliseconds));
		}

		/// <summary>
		/// Converts the number of "Ticks" to the equivalent SportTime
		/// </summary>
		/// <param name="ticks">
		/// number of ticks (positive or negative)
		/// </param>
		/// <returns>
		/// SportTime
		/// </returns>
		public static SportTime FromTicks(long ticks) {
			return new SportTime(TimeSpan.FromTicks(ticks));
		}

		/// <summary>
		/// Converts from a DateTime to a SportTime
		/// </summary>
		public static SportTime FromDateTime(DateTime dateTime) {
			return new SportTime(dateTime);
		}

		/// <summary>
		/// Converts from a Timespan to a SportTime
		/// </summary>
		public static SportTime FromTimeSpan(TimeSpan timeSpan) {
			return new SportTime(timeSpan);
		}

		/// <summary>
		/// Gets "SportTime" which represents the current time of the day.
		/// </summary>
		/// <value>
		/// The "SportTime" which represents the current time of the day.
		/// </value>
		public static SportTime Now {
			get { return new SportTime(DateTime.Now.TimeOfDay); }
		}

		/// <summary>
		/// Gets "SportTime" which represents the time of the day 00:00:00:00.
		/// </summary>
		/// <value>
		/// The "SportTime" which represents the time zero of the day.
		/// </value>
		public static SportTime Zero {
			get { return new SportTime(TimeSpan.Zero); }
		}

		/// <summary>
		/// Gets "SportTime" which represents the time of the day 00:00:00:00.
		/// </summary>
		/// <value>
		/// The "SportTime" which represents the time zero of the day.
		/// </value>
		public static SportTime Intitial {
			get { return new SportTime(TimeSpan.Zero); }
		}


		public static SportTime Random(SportTime min, SportTime max) {
			// The value is drawn uniformly from [min, max). If min is greater than max, the draw
			// comes from the reversed range.
			return new SportTime((long)((max.Ticks - min.Ticks) * random.NextDouble() + min.Ticks));
		}

		/// <summary>
		/// The generator is seeded from a new Guid so that instances created at nearly the same
		/// moment do not share the time-based default seed. Random is not thread-safe.
		/// </summary>
		private static Random random = new Random(Guid.NewGuid().GetHashCode());

		/// <summary>
		/// This property exposes the raw ticks for serializers, because BaseSpan is excluded from
		/// XML, JSON and Entity Framework mapping.
		/// </summary>
		public long Serialize {
			get {
				return this.BaseSpan.Ticks;
			}
			set {
				this.BaseSpan = new TimeSpan(value);
			}
		}


		/// <summary>
		/// Gets the absolute day component of the time represented by this instance.
		/// </summary>
		/// <value>
		/// The day component, expressed as a non-negative value.
		/// </value>
		public int Days { get { return Math.Abs(this.BaseSpan.Days); } }
		/// <summary>
		/// Gets the hour component of the date represented by this instance.
		/// </summary>
		/// <value>
		/// The hour component, expressed as a value between 0 and 23.
		/// </value>
		public int Hours { get { return Math.Abs(this.BaseSpan.Hours); } }
		/// <summary>
		/// Gets the minute component of the date represented by this instance.
		/// </summary>
		/// <value>
		/// The minute component, expressed as a value between 0 and 59.
		/// </value>
		public int Minutes { get { return Math.Abs(this.BaseSpan.Minutes); } }
		/// <summary>
		/// Gets the seconds component of the date represented by this instance.
		/// </summary>
		/// <value>
		/// The seconds component, expressed as a value between 0 and 59.
		/// </value>
		public int Seconds { get { return Math.Abs(this.BaseSpan.Seconds); } }

		/// <summary>
		/// Gets the milliseconds component of the date represented by this instance.
		/// </summary>
		/// <value>
		/// The milliseconds component, expressed as a value between 0 and 999.
		/// </value>
		public int Milliseconds { get { return Math.Abs(this.BaseSpan.Milliseconds); } }

		public long Ticks { get { return this.BaseSpan.Ticks; } }

		/// <summary>
		/// Gets the value of the current TimeSpanValue structure expressed in whole and fractional days.
		/// </summary>
		/// <value>
		/// The total number of days represented by this instance.
		/// </value>
		public double TotalDays { get { return this.BaseSpan.TotalDays; } }
		/// <summary>
		/// Gets the value of the current TimeSpanValue structure expressed in whole and fractional hours.
		/// </summary>
		/// <value>
		/// The total number of hours represented by this instance.
		/// </value>
		public double TotalHours { get { return this.BaseSpan.TotalHours; } }
		/// <summary>
		/// Gets the value of the current TimeSpanValue structure expressed in whole and fractional minutes.
		/// </summary>
		/// <value>
		/// The total number of minutes represented by this instance.
		/// </value>
		public double TotalMinutes { get { return this.BaseSpan.TotalMinutes; } }
		/// <summary>
		/// Gets the value of the current TimeSpanValue structure expressed in whole and fractional seconds.
		/// </summary>
		/// <value>
		/// The total number of seconds represented by this instance.
		/// </value>
		public double TotalSeconds { get { return this.BaseSpan.TotalSeconds; } }
		/// <summary>
		/// Gets the value of the current TimeSpanValue structure expressed in whole and fractional milliseconds.
		/// </summary>
		/// <value>
		/// The total number of milliseconds represented by this instance.
		/// </value>
		public double TotalMilliseconds { get { return this.BaseSpan.TotalMilliseconds; } }

		/// <summary>
		/// Gets the hour component including the hours of the day component.
		/// </summary>
		/// <value>
		/// The number of whole hours represented by this instance.
		/// </value>
		public int FullHours { get { return this.BaseSpan.Hours + (this.BaseSpan.Days * 24); } }

		/// <summary>
		/// Per-digit values come from the millisecond component, so any precision finer than one
		/// millisecond is ignored here.
		/// </summary>
		public int Tenths { get { return Math.Abs(this.BaseSpan.Milliseconds / 100); } }
		/// <summary>
		/// This is the hundredths digit alone, not cumulative. For example, 345 ms gives 4. Tenths
		/// gives 3 and Thousandths gives 5.
		/// </summary>
		public int Hundreths { get { return Math.Abs(this.BaseSpan.Milliseconds / 10 % 10); } }
		public int Thousandths { get { return Math.Abs(this.BaseSpan.Milliseconds % 10); } }


		public double TotalTenths { get { return this.BaseSpan.TotalMilliseconds / 100; } }
		public double TotalHundreths { get { return this.BaseSpan.TotalMilliseconds / 10; } }
		public double TotalThousandths { get { return this.BaseSpan.TotalMilliseconds; } }

		public string PrecisionTenthString {
			get { return this.GetFormattedString(Precision.t); }
		}

		/// <summary>
		/// Gets the fraction of a second duration at a 1/10 second precision
		/// </summary>
		public double FractionalPart_10 {
			// Ticks % 10^7 is the sub-second part of the value in ticks. Dividing by 10^6 leaves
			// tenths. The remainder keeps the sign of Ticks, so negative values give negative
			// digits, and callers apply Math.Abs.
			get { return (int)((this.BaseSpan.Ticks % Math.Pow(10, TIMESPAN_SIZE)) / (100L * 10L * 1000L)); }
		}

		/// <summary>
		/// Gets the fraction of a second duration at a 1/100 second precision
		/// </summary>
		public int FractionalPart_100 {
			get { return (int)((this.BaseSpan.Ticks % Math.Pow(10, TIMESPAN_SIZE)) / (10L * 10L * 1000L)); }
		}

		/// <summary>
		/// Gets the fraction of a second duration at a 1/1000 second precision
		/// </summary>
		public int FractionalPart_1000 {
			get { return (int)((this.BaseSpan.Ticks % Math.Pow(10, TIMESPAN_SIZE)) / (10L * 1000L)); }
		}


		/// <summary>
		/// Gets the fraction of a second duration at a 1/10000 second precision
		/// </summary>
		public int FractionalPart_10000 {
			get { return (int)(this.BaseSpan.Ticks % Math.Pow(10, TIMESPAN_SIZE) / 1000L); }
		}


		/// <summary>
		/// Gets the fraction of a second in 10 μs units
		/// </summary>
		public int FractionalPart_100000 {
			get { return (int)(this.BaseSpan.Ticks % Math.Pow(10, TIMESPAN_SIZE) / (10L * 10L)); }
		}


		/// <summary>
		/// Gets the fraction of a second in μs uits
		/// </summary>
		public int FractionalPart_1000000 {
			get { return (int)(this.BaseSpan.Ticks % Math.Pow(10, TIMESPAN_SIZE) / 10L); }
		}

		/// <summary>
		/// Gets the fraction of a second in 100 ns units
		/// </summary>
		public int FractionalPart_10000000 {
			get { return (int)(this.BaseSpan.Ticks % Math.Pow(10, TIMESPAN_SIZE)); }
		}

		/// <summary>
		/// Gets a DateTime structuxe the repressents the current Time element
		/// </summary>
		public DateTime DateTime {
			get {
				DateTime yearDate = DateTime.Now;
				// The date is always today's local date. Only the absolute time-of-day components
				// are used, so the sign and the days are lost.
				return new DateTime(yearDate.Year, yearDate.Month, yearDate.Day, this.Hours, this.Minutes, this.Seconds, this.Milliseconds);
			}
		}

		public static bool operator ==(SportTime t1, SportTime t2) {
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(t1, t2)) {
				return true;
			}
			// If one is null, but not both, return false.
			else if ((object)t1 == null) {
				return (object)t2 == null;
			} else if ((object)t2 == null) {
				return false;
			} else {
				return t1.BaseSpan == t2.BaseSpan;
			}
		}

		public static bool operator !=(SportTime t1, SportTime t2) {
			return !(t1 == t2);
		}

		/// <summary>
		/// The ordering operators dereference both operands and throw on null, unlike ==.
		/// </summary>
		public static bool operator <(SportTime t1, SportTime t2) {
			return t1.BaseSpan < t2.BaseSpan;
		}

		public static bool operator <=(SportTime t1, SportTime t2) {
			return t1.BaseSpan <= t2.BaseSpan;
		}

		public static bool operator >(SportTime t1, SportTime t2) {
			return t1.BaseSpan > t2.BaseSpan;
		}

		public static bool operator >=(SportTime t1, SportTime t2) {
			return t1.BaseSpan >= t2.BaseSpan;
		}



		public static bool Equals(SportTime t1, SportTime t2) {
			return (t1 == t2);
		}

		public bool Equals(SportTime obj) {
			if (((object)obj) == null)
				return false;
			return this.BaseSpan.Equals(obj.BaseSpan);
		}

		public override bool Equals(object obj) {
			SportTime other = obj as SportTime;

			if (((object)other) == null)
				return false;
			return this.BaseSpan.Equals(other.BaseSpan);
		}

		public int CompareTo(Object obj) {
			// Any non-SportTime argument throws InvalidCastException. TimeSpan.CompareTo(null)
			// returns 1, so null sorts first.
			return obj == null ? this.BaseSpan.CompareTo(null) : this.BaseSpan.CompareTo(((SportTime)obj).BaseSpan);
		}
		#region Basic arithmetic operators

		public static SportTime operator +(SportTime t1, SportTime t2) {
			TimeSpan sportTime = TimeSpan.Zero;

			// A null operand is treated as zero. Both being null gives zero.
			if ((t1 != null) && (t2 != null)) {
				sportTime = t1.BaseSpan + t2.BaseSpan;
			} else if ((t1 == null) && (t2 != null)) {
				sportTime = t2.BaseSpan;
			} else if ((t1 != null) && (t2 == null)) {
				sportTime = t1.BaseSpan;
			}
			return new SportTime(sportTime);
		}

		public SportTime Add(SportTime span) {
			return this + span;
		}

		public SportTime Add(SportTime span, Precision p) {
			return Add(this, span, p);
		}

		public static SportTime Add(SportTime e1, SportTime e2, Precision p) {
			return Add(e1, e2, p, Rounding.Truncate);
		}

		public static SportTime Add(SportTime e1, SportTime e2, Precision p, Rounding r) {
			if (r == Rounding.RoundUp) {
				return (e1 + e2).RoundUp(p);
			} else {
				return (e1 + e2).Truncate(p);
			}
		}

		public void AddTenthInternal() {
			// 10^6 ticks is one tenth of a second. Both calls change this instance in place.
			this.BaseSpan = this.BaseSpan.Add(new TimeSpan(1000000L));
		}
		public void AddSecondInternal() {
			this.BaseSpan = this.BaseSpan.Add(new TimeSpan(TimeSpan.TicksPerSecond));
		}

		public static SportTime operator -(SportTime t) {
			return t.Negate();
		}

		public static SportTime operator -(SportTime t1, SportTime t2) {
			TimeSpan sportTime = TimeSpan.Zero;

			if ((t1 != null) && (t2 != null)) {
				sportTime = t1.BaseSpan - t2.BaseSpan;
			} else if ((t1 == null) && (t2 != null)) {
				// A null left operand is treated as zero, so the result is the negation of t2.
				sportTime = (TimeSpan.Zero - t2.BaseSpan);
			} else if ((t1 != null) && (t2 == null)) {
				sportTime = t1.BaseSpan;
			}
			return new SportTime(sportTime);
		}

		public SportTime Substract(SportTime span) {
			return this - span;
		}

		public SportTime Subtract(SportTime span, Precision p) {
			return Subtract(this, span, p);
		}

		public static SportTime Subtract(SportTime e1, SportTime e2, Precision p) {
			return Subtract(e1, e2, p, Rounding.Truncate);
		}

		public static SportTime Subtract(SportTime e1, SportTime e2, Precision p, Rounding r) {
			if (r == Rounding.RoundUp) {
				return (e1 - e2).RoundUp(p);
			} else {
				return (e1 - e2).Truncate(p);
			}
		}

		public SportTime Duration() {
			return new SportTime(this.BaseSpan.Duration());
		}

		public SportTime Negate() {
			return new SportTime(this.BaseSpan.Negate());
		}

		public SportTime Multiply(int multiplicator) {
			// Tick multiplication is unchecked and can overflow silently.
			return SportTime.FromTicks(this.Ticks * multiplicator);
		}

		public SportTime Divide(int divider) {
			// Dividing by zero gives zero instead of an exception. Integer division on ticks
			// truncates toward zero.
			if (divider == 0) {
				return SportTime.Zero;
			} else {
				return SportTime.FromTicks(this.Ticks / divider);
			}
		}

		#endregion

		#region Rounding and truncation

		/// <summary>
		/// Rounds up the current instance's ticks to the next specified level of precision.
		/// 
		/// If the Time instance's ticks have the precision specified; no changes will occur.
		/// </summary>
		/// <param name="p">
		/// A Precision indicating the level of precision to round to.
		/// </param>
		/// <returns>
		/// A normalized Time instance; rounded to the specified precision.
		/// </returns> 
		 public SportTime RoundUp(Precision p) {
			return SportTime.RoundUp(this, p);
		}

		public static SportTime RoundUp(SportTime span, Precision p) {
			int x = (int)p;
			if (x < 0) {
				throw (new ArgumentException("precision must be non-negative"));
			} else {
				// how far off are we?
				int p2 = (int)Math.Pow(10.0, (TIMESPAN_SIZE - x));

				long ticks = 0;
				bool sign = true;

				// Rounding works on the magnitude, so negative values are rounded away from zero,
				// the same way as positive ones. For example, -1.21 s rounded up to tenths becomes
				// -1.3 s.
				if (span.BaseSpan.Ticks >= 0) {
					ticks = span.BaseSpan.Ticks;
					sign = true;
				} else {
					ticks = span.BaseSpan.Negate().Ticks;
					sign = false;
				}

				// A value that is already on the precision boundary has no remainder and is
				// returned unchanged.
				long remainder = ticks % p2;
				if (remainder > 0) {
					if (sign) {
						return new SportTime(ticks - remainder + p2);
					} else {
						return new SportTime((-1 * (ticks - remainder + p2)));
					}
				} else {
					return new SportTime(span.BaseSpan.Ticks);
				}
			}
		}


		/// <summary>
		/// Truncates the current instance's ticks to the next specified level of precision.
		/// 
		/// If the Time instance's ticks have the precision specified; no changes will occur.
		/// </summary>
		/// <param name="p">
		/// A Precision indicating the level of precision to truncate to.
		/// </param>
		/// <returns>
		/// A normalized Time instance; truncated to the specified precision.
		/// </returns> 
		public SportTime Truncate(Precision p) {
			return Truncate(this, p);
		}

		public static SportTime Truncate(SportTime span, Precision p) {
			int x = (int)p;

			if (x < 0) {
				throw (new ArgumentException("precision must be non-negative"));
			} else {
				int p2 = (int)Math.Pow(10, (TIMESPAN_SIZE - x));

				// Truncation also works on the magnitude, so it always moves toward zero. For
				// example, -1.29 s truncated to tenths becomes -1.2 s.
				if (span.BaseSpan.Ticks >= 0) {
					return new SportTime((span.BaseSpan.Ticks - (span.BaseSpan.Ticks % p2)));
				} else {
					long ticks = span.BaseSpan.Ticks * -1;
					return new SportTime((-1 * (ticks - (ticks % p2))));
				}
			}

		}

		public SportTime PrecisionSecond {
			get { return this.PrecisionSecondTruncated; }
		}

		public SportTime PrecisionSecondTruncated {
			get { return this.Truncate(Precision.s); }
		}

		public SportTime PrecisionSecondRoundedUp {
			get { return this.RoundUp(Precision.s); }
		}


		public SportTime PrecisionTenth {
			get { return this.PrecisionTenthTruncated; }
		}

		public SportTime PrecisionTenthTruncated {
			get { return this.Truncate(Precision.t); }
		}

		public SportTime PrecisionTenthRoundedUp {
			get { return this.RoundUp(Precision.t); }
		}


		public SportTime PrecisionHundredth {
			get { return this.PrecisionHundredthTruncated; }
		}

		public SportTime PrecisionHundredthTruncated {
			get { return this.Truncate(Precision.h); }
		}

		public SportTime PrecisionHundredthRoundedUp {
			get { return this.RoundUp(Precision.h); }
		}


		public SportTime PrecisionThousandth {
			get { return this.PrecisionThousandthTruncated; }
		}

		public SportTime PrecisionThousandthTruncated {
			get { return this.Truncate(Precision.th); }
		}

		public SportTime PrecisionThousandthRoundedUp {
			get { return this.RoundUp(Precision.th); }
		}

		#endregion

		#region Related public methods


		/// <summary>
		/// Removes a leading "+" if present
		/// </summary>
		public override string ToString() {
			// Seven fractional digits show the full tick precision. The sign is requested so that
			// a negative value keeps its "-" while a "+" is stripped.
			return this.ToFormattedString(Precision.p1_10000000, true).Replace("+", "");
		}

		public string ToString(string format) {
			return this.BaseSpan.ToString(format);
		}

		public string ToString(string format, IFormatProvider formatProvider) {
			return this.BaseSpan.ToString(format, formatProvider);
		}


		/// <summary>
		/// Gets the string of the fractional part at a specified precision level such as a  "<c>4</c>" within "<c>5.4</c>" seconds
		/// </summary>
		/// <returns>
		/// A string of the digit(s) behind the comma with no leading whitespace; empty if Precision is seconds
		/// </returns>
		public string GetFractionalString(Precision p) {
			return GetFractionalString(this, p);
		}
		public static string GetFractionalString(SportTime time, Precision p) {
			switch (p) {
				case Precision.t:
					return Math.Abs(time.FractionalPart_10).ToString();
				case Precision.h:
					return string.Format("{0:00}", Math.Abs(time.FractionalPart_100));
				case Precision.th:
					return string.Format("{0:000}", Math.Abs(time.FractionalPart_1000));
				case Precision.tenthousandth:
					return string.Format("{0:0000}", Math.Abs(time.FractionalPart_10000));
				case Precision.p1_100000:
					return string.Format("{0:00000}", Math.Abs(time.FractionalPart_100000));
				case Precision.p1_1000000:
					return string.Format("{0:000000}", Math.Abs(time.FractionalPart_1000000));
				case Precision.p1_10000000:
					return string.Format("{0:0000000}", Math.Abs(time.FractionalPart_10000000));
				default:
					return "";
			}
		}

		/// <summary>
		/// Gets the SportTime in ss.f precision (no minutes and hour fractiions) such as "5.4" if 5.4s
		/// </summary>
		/// <returns>
		/// e.g. "<c>5.4</c>"
		/// </returns>
		public string ToSecondsString(Precision p) {
			return ToSecondsString(this, p);
		}

		/// <summary>
		/// Gets <paramref name="time"/>'s string in ss.f precision (no minutes and hour fractins)  such as "<c>5.4</c>" if 5.4s
		/// </summary>
		/// <param name="time">
		/// The Time Object
		/// </param>
		/// <returns>
		/// The Format Pattern is "{TotalSeconds}.FFFFFFF" where the amount of digits varies on the precision level.
		/// </returns>
		public static string ToSecondsString(SportTime time, Precision p) {
			//ss
			if (p == Precision.s) {
				// The sign is dropped, so a negative value formats the same as a positive one.
				return ((int)(Math.Abs(time.TotalSeconds))).ToString();
			} else {
				return ((int)(Math.Abs(time.TotalSeconds))).ToString() + "." + SportTime.GetFractionalString(time, p);
			}
		}

		/// <summary>
		/// Gets the string of the <c>SportTime</c> value as total minutes and seconds such as "4:5.4" if 4min 5.4s
		/// </summary>
		/// <param name="p">Precision as a default accuracy of seconds</param>
		/// <returns>
		///  e.g. "<c>4:5.4</c>" if precision was set to <c>t</c>
		/// </returns>
		public string ToMinutesSecondsString(Precision p = Precision.s) {
			return ToMinutesSecondsString(this, p);
		}

		/// <summary>
		/// Gets the string of the <paramref name="time"/>'s value as total minutes and seconds such as "4:5.4" if 4min 5.4s
		/// </summary>
		/// <param name="time">the Time to be output</param>
		/// <param name="p">Precision Level</param>
		/// <returns>
		///  e.g. "<c>4:5.4</c>" if precision was set to <c>t</c>
		/// </returns>
		public static string ToMinutesSecondsString(SportTime time, Precision p = Precision.s) {
			if (p == Precision.s) {
				// Seconds are written without zero padding, so 4 min 5 s gives "4:5".
				return ((int)Math.Abs(time.TotalMinutes)).ToString() + ConstSeperatorMinutesSeconds + Math.Abs(time.Seconds).ToString();
			} else {
				return ((int)Math.Abs(time.TotalMinutes)).ToString() + ConstSeperatorMinutesSeconds + Math.Abs(time.Seconds).ToString()+ ConstSeperatorSecondsFractions + SportTime.GetFractionalString(time, p);
			}
		}

		public string ToHoursMinutesString() {
			return ToHoursMinutesString(this);
		}

		public static string ToHoursMinutesString(SportTime time) {
			return string.Format("{0:#0}" + ConstSeperatorHoursMinutes + "{1:00}", Math.Abs(time.FullHours), Math.Abs(time.Minutes));
		}




		public string ToTimeOfDayString(Precision p) {
			return ToTimeOfDayString(this, p);
		}

		public static string ToTimeOfDayString(SportTime time, Precision p) {
			if (p == Precision.s) {
				return string.Format("{0:#0}" + ConstSeperatorHoursMinutes + "{1:00}" + ConstSeperatorMinutesSeconds + "{2:00}" ,Math.Abs(time.Hours), Math.Abs(time.Minutes), Math.Abs(time.Seconds));
			} else {
				return string.Format("{0:#0}" + ConstSeperatorHoursMinutes + "{1:00}" + ConstSeperatorMinutesSeconds + "{2:00}" , Math.Abs(time.Hours), Math.Abs(time.Minutes), Math.Abs(time.Seconds)) + ConstSeperatorSecondsFractions + SportTime.GetFractionalString(time, p);
			}
		}

		public string ToFullString(Precision p) {
			return ToFullString(this, p);
		}

		public static string ToFullString(SportTime time, Precision p) {
			if (p == Precision.s) {
				return string.Format("{0:00}" + ConstSeperatorHoursMinutes + "{1:00}" + ConstSeperatorMinutesSeconds + "{2:00}", Math.Abs(time.FullHours), Math.Abs(time.Minutes), Math.Abs(time.Seconds));
			} else {
				return string.Format("{0:00}" + ConstSeperatorHoursMinutes + "{1:00}" + ConstSeperatorMinutesSeconds + "{2:00}", Math.Abs(time.FullHours), Math.Abs(time.Minutes), Math.Abs(time.Seconds)) + ConstSeperatorSecondsFractions + SportTime.GetFractionalString(time, p);
			}
		}



		/// <summary>
		/// Shortens the time span fully-qualified,  one without leading 0 in hours and minutes.
		/// </summary>
		/// <param name="p">Number of digits of fractional seconds required (Milliseconds included)</param>
		/// <param name="diff">whether to include a leading "+" or "-"</param>
		/// <returns>Formatted string</returns>
		public string ToFormattedString(Precision p, bool diff) {
			return ToFormattedString(this, p, diff);
		}

		/// <summary>
		/// Shortens the time span fully-qualified,  one without leading 0 in hours and minutes.
		/// </summary>
		/// <param name="time">Value to format</param>
		/// <param name="p">Number of digits of fractional seconds required (Milliseconds included)</param>
		/// <param name="diff">whether to include a leading "+" or "-"</param>
		/// <returns>Formatted string</returns>
		public static string ToFormattedString(SportTime time, Precision p, bool diff) {
			//hours:minutes:seconds.x
			int hrs = time.FullHours;
			string ts = string.Format("{0:#0}" + ConstSeperatorHoursMinutes + "{1:00}" + ConstSeperatorMinutesSeconds + "{2:00}",Math.Abs(hrs), Math.Abs(time.Minutes), Math.Abs(time.Seconds));

			//minutes:seconds.x
			if (hrs == 0) {
				ts = string.Format("{0:#0}" + ConstSeperatorMinutesSeconds + "{1:00}", Math.Abs(time.Minutes), Math.Abs(time.Seconds));
			}

			//seconds.x
			if (hrs == 0 && time.Minutes == 0) {
				ts = string.Format("{0:#0}", Math.Abs(time.Seconds));
			}

			//ss.t
			if (p != Precision.s) {
				ts = ts + ConstSeperatorSecondsFractions + time.GetFractionalString(p);
			}

			//add sign if required
			if (diff == true) {
				// Zero gets no sign, even when the sign is requested.
				if (time.Ticks > 0L) { ts = "+" + ts; } else if (time.Ticks < 0L) { ts = "-" + ts; }
			} else {
				if (time.Ticks < 0L) { ts = "-" + ts; }
			}
			return ts;
		}

		public string ToHoursMinutesSecondsLabeled() {
			return ToHoursMinutesSecondsLabeled(this);
		}

		public static string ToHoursMinutesSecondsLabeled(SportTime time) {
			return time.FullHours.ToString("#0") + "h" + time.Minutes.ToString("00") + "m" + time.Seconds.ToString("00") + "s";
		}

		public string ToHoursMinutesSecondsShortenedAndLabeledString() {
			return ToHoursMinutesSecondsShortenedAndLabeledString(this);
		}

		public static string ToHoursMinutesSecondsShortenedAndLabeledString(SportTime time) {
			// The test uses the hour of the day, so a value of whole days with no extra hours
			// falls through to the minute branch and loses its days.
			if (time.Hours > 0) {
				return time.FullHours.ToString("#0") + "h" + time.Minutes.ToString("00") + "m" + time.Seconds.ToString("00") + "s";
			} else if (time.Minutes > 0) {
				return time.Minutes.ToString("#0") + "m" + time.Seconds.ToString("00") + "s";
			} else {
				return time.Seconds.ToString("#0") + "s";
			}
		}


		public string ToAlgeTimeStrimg(Precision p = Precision.tenthousandth) {
			return ToAlgeTimeStrimg(this, p);
		}

		public static string ToAlgeTimeStrimg(SportTime time, Precision p = Precision.tenthousandth) {
			StringBuilder stringbuilder = new StringBuilder();
			stringbuilder.AppendFormat("{0:00}" + ConstSeperatorHoursMinutes + "{1:00}" + ConstSeperatorMinutesSeconds + "{2:00}",Math.Abs(time.Hours),Math.Abs(time.Minutes),Math.Abs(time.Seconds));
			// Precisions coarser than ten-thousandths are right-padded to four digits, and finer
			// precisions are always cut to four digits. For example, tenths ".3" becomes ".3000".
			if (p < Precision.tenthousandth) {
				stringbuilder.Append(ConstSeperatorSecondsFractions +SportTime.GetFractionalString(time, p).PadRight(4, '0'));
			} else {
				stringbuilder.Append(ConstSeperatorSecondsFractions + SportTime.GetFractionalString(time, Precision.tenthousandth));
			}
			return stringbuilder.ToString();
		}


		public string ToDiffernceString(string timeString) {
			return ToDiffernceString(this, timeString);
		}

		public static string ToDiffernceString(SportTime time, string timeString) {
			if (time.Ticks > 0L) {
				return "+" + timeString;
			} else if (time.Ticks < 0L) {
				return "-" + timeString;
			} else {
				return timeString;
			}
		}

		public string GetTimeOfDay(Precision p) {
			return GetFormattedString(p, ConstSeperatorSecondsFractions, TimeFormat.SecondsMinutesHoursFixed);
		}

		public string GetFormattedString(Precision p) {
			return GetFormattedString(p, ConstSeperatorSecondsFractions, TimeFormat.SecondsMinutesHoursVariable);
		}

		public string GetFormattedString(Precision p, TimeFormat f) {
			return GetFormattedString(p, ConstSeperatorSecondsFractions, f);
		}

		public string GetFormattedString(Precision p, string seperator) {
			return GetFormattedString(p, seperator, TimeFormat.SecondsMinutesHoursVariable);
		}

		public string GetFormattedString(Precision p, string seperator, TimeFormat f) {
			StringBuilder ts = new StringBuilder();

			// The fixed format pads every field to two digits and ignores days.
			if (f == TimeFormat.SecondsMinutesHoursFixed) {
				ts.Append(string.Format("{0:00}" + ConstSeperatorHoursMinutes + "{1:00}" + ConstSeperatorMinutesSeconds + "{2:00}" , Math.Abs(Hours),Math.Abs(Minutes), Math.Abs(Seconds)));
			} else if (f == TimeFormat.SecondsMinutesHoursVariable) {

				if (Hours > 0) {
					ts.Append(Hours.ToString());
					ts.Append(ConstSeperatorHoursMinutes);
					if (Minutes < 10) {
						ts.Append("0");
					}
					ts.Append(Minutes.ToString());
					ts.Append(ConstSeperatorMinutesSeconds);
					if (Seconds < 10) {
						ts.Append("0");
					}
				} else if (Minutes > 0) {
					ts.Append(Minutes.ToString());
					ts.Append(ConstSeperatorMinutesSeconds);
					if (Seconds < 10) {
						ts.Append("0");
					}
				}
				ts.Append(Seconds);
			} else {
				// Any other format writes whole total seconds.
				ts.Append((int)TotalSeconds);
			}


			// Each precision adds its number of fraction digits.
			if (p > Precision.s) {
				ts.Append(seperator);
				switch (p) {
					case Precision.t:
						ts.Append(Math.Abs(Tenths).ToString());
						break;
					case Precision.h:
						ts.Append(Math.Abs(Tenths).ToString());
						ts.Append(Math.Abs(Hundreths).ToString());
						break;
					case Precision.th:
						ts.Append(Math.Abs(Tenths).ToString());
						ts.Append(Math.Abs(Hundreths).ToString());
						ts.Append(Math.Abs(Thousandths).ToString());
						break;
					default:
						ts.Append(GetFractionalString(this, p));
						break;
				}
			}
			return ts.ToString();
		}


		public string GetFormattedString(Precision p, bool diff) {
			return GetFormattedString(p, ConstSeperatorSecondsFractions, diff, TimeFormat.SecondsMinutesHoursVariable);
		}

		public string GetFormattedString(Precision p, bool diff, TimeFormat f) {
			return GetFormattedString(p, ConstSeperatorSecondsFractions, diff, f);
		}

		public string GetFormattedString(Precision p, string seperator, bool diff) {
			return GetFormattedString(p, seperator, diff, TimeFormat.SecondsMinutesHoursVariable);
		}

		public string GetFormattedString(Precision p, string seperator, bool diff, TimeFormat f) {
			if (diff) {
				// Zero gets no sign.
				if (this.BaseSpan < TimeSpan.Zero) {
					return "-" + this.GetFormattedString(p, seperator, f);
				} else if (this.BaseSpan > TimeSpan.Zero) {
					return "+" + this.GetFormattedString(p, seperator, f);
				}
			}

			return this.GetFormattedString(p, seperator, f);
		}
		#endregion

		#region Private members for public method

		private static bool CheckIfFormatted(string text, Precision p) {
			string regex = @"[+,-]?((([0-9]{1,6}([.]|[:]))?(([0-2]?[0-3])|([0-1]?[0-9]))[:])?([0-5])?[0-9][:])?[0-5]?[0-9]";
			if (p != Precision.s) {
				// The value of Precision is used as the exact number of fractional digits
				// required. For example, t requires one digit.
				regex += @"[.][0-9]{" + ((int)p).ToString() + @"}";
			}
			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(regex);
			System.Text.RegularExpressions.Match m = r.Match(text);

			// The regular expressions are not anchored, so a successful match alone does not mean
			// the whole text fits. Comparing the match length with the text length is what
			// requires the whole string to match. The match begins at its first position, so
			// leading junk also causes a rejection.
			return m.Length == text.Length;
		}

		/// <summary>
		/// Checks whether the text is a time string of up to days, hours, minutes, seconds and up to 7 fractional digits.
		/// </summary>
		private static bool CheckIfFormatted(string text) {
			// The optional prefix is either a day count of up to four digits followed by '.' or
			// ':' and an hour from 0 to 23, or an hour count of up to five digits. The fraction
			// may have zero to seven digits, the number that fits in ticks.
			string regex = @"[+-]?(((([0-9]{1,4}([.:])(([0-1]?[0-9])|([2][0-3])))|([0-9]{1,5}))[:])?([0-5])?[0-9][:])?[0-5]?[0-9]([.][0-9]{0,7})?";

			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(regex);
			System.Text.RegularExpressions.Match m = r.Match(text);

			if (m.Length == text.Length) {
				return true;
			}
			return false;
		}

		private static bool CheckIfSecondsString(string text) {
			string regex = @"[+-]?[0-9]+([.][0-9]{0,7})?";

			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(regex);
			System.Text.RegularExpressions.Match m = r.Match(text);

			if (m.Length == text.Length) {
				return true;
			}
			return false;
		}

		#endregion

		#region Static Parse methods

		public static SportTime Parse(string timestring) {
			// Null, empty and whitespace-only input all give zero.
			if (string.IsNullOrWhiteSpace(timestring)) {
				return new SportTime();
			}

			string normalized = timestring.Trim();
			
			// The culture's decimal separator becomes ".". Under a culture whose separator is ".",
			// the replacement leaves the string unchanged.
			if (normalized.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)) {
				normalized = normalized.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ConstSeperatorSecondsFractions);
			}

			// The order matters. A plain number such as "75" also matches the clock pattern, so it
			// is read by ParseFormatted as 75 seconds, and the seconds-only parser only receives
			// what the clock pattern rejects, such as "75.123" where the minute field would exceed
			// 59.
			if (CheckIfFormatted(normalized)) {
				return ParseFormatted(normalized);
			}
			if (CheckIfSecondsString(normalized)) {
				return ParseSecondsString(normalized);
			}
			// This is the last fallback. Any failure is passed to the exception handler, and zero
			// is returned instead of an exception being thrown.
			try {
				return new SportTime(TimeSpan.Parse(timestring));
			} catch (Exception exc) {
				SportTime result = new SportTime();
				BRARETEC.Exceptions.ExceptionHandler.HandleException(exc, "SportTime Parse: " + timestring, result);
				return result;

			}
		}


		/// <summary>
		/// Parses a string of unformatted amount of time based fractions of seconds, hours, minutes, seconds and
		/// not seperatated by any seperator such as "12223" for "12m 22.3s" at tenth precision.
		/// Use this method to read compact Time strings of csv or xml.
		/// MilliSeconds are used internally.
		/// </summary>
		/// <param name="s">
		/// A valid string denoting an Time instance.
		/// </param>
		/// <returns>
		/// A Time instance.
		/// </returns>
		public static SportTime ParseUnformatted(string s, Precision p) {
			return ParseUnformatted(s, p, TimeFormat.SecondsMinutesHoursVariable);
		}

		/// <summary>
		/// Parses a string of unformatted amount of time based fractions of seconds, hours, minutes, seconds and
		/// not seperatated by any seperator such as "12223" for "12m 22.3s" at tenth precision.
		/// Use this method to read compact Time strings of csv or xml.
		/// MilliSeconds are used internally.
		/// </summary>
		/// <returns>
		/// A Time instance. Corespondung to the Precision
		/// </returns>
		public static SportTime ParseUnformatted(string s, Precision p, TimeFormat f) {
			bool isNegative = false;
			if (s.StartsWith("-")) {
				isNegative = true;
				s = s.Substring(1);
			} else if (s.StartsWith("+")) {
				s = s.Substring(1);
			}

			// Separators are removed before the digits are read, so "12:22.3" and "12223" give the
			// same result. The sign is removed before this step, so only a leading sign is
			// recognised.
			s = s.Replace(ConstSeperatorSecondsFractions, "").Replace(",", "").Replace(ConstSeperatorHoursMinutes, "").Replace(" ", "").Trim();

			if (s == null || s == "") {
				return new SportTime(TimeSpan.Zero);
			}

			// Convert.ToInt32 throws on non-digits and on values above int.MaxValue, and nothing
			// here catches it. The scaling below also runs in int, so a long compact entry can
			// overflow silently.
			int t = Convert.ToInt32(s);

			int days = 0, hr = 0, mn = 0, sc = 0, ms = 0;

			//adjust for non millisecond precision levels
			if (p == Precision.s) {
				t = t * 1000;
			} else if (p == Precision.t) {
				t = t * 100;
			} else if (p == Precision.h) {
				t = t * 10;
			} else if (p > Precision.th) {
				// Digits finer than milliseconds are dropped.
				t = t / (int)Math.Pow(10, (int)p - 3);
			}

			// With the example above, ms = 300 and t = 1222. The variable format then takes two
			// digits each for seconds (22), minutes (12) and hours, and any remainder becomes
			// days. The fixed format puts every remaining whole second into seconds.
			ms = t % 1000;
			t /= 1000;

			if (f == TimeFormat.SecondsMinutesHoursFixed) {
				sc = t;
			} else {
				sc = t % 100;
				t /= 100;
				mn = t % 100;
				t /= 100;
				hr = t % 100;
				t /= 100;
				days = t;
			}

			if (isNegative) {
				return new SportTime(days, hr, mn, sc, ms).Negate();
			}
			return new SportTime(days, hr, mn, sc, ms);
		}

		/// <summary>
		/// Parses a string of seconds with the or without fractional digits such as "5.43" into a SportTime object
		/// </summary>
		/// <param name="timestring">
		/// A valid string of domain "[+,-]?[0-9]+[.,][0-9]+"
		/// </param>
		/// <returns>
		/// A Time instance.
		/// </returns>
		public static SportTime ParseSecondsStringChecked(string timestring) {
			if (!CheckIfSecondsString(timestring)) {
				return new SportTime();
			}
			return ParseSecondsString(timestring);
		}

		/// <summary>
		/// Parses a string of seconds with the or without fractional digits such as "5.43" into a SportTime object
		/// </summary>
		/// <param name="timestring">
		/// A valid string of domain "[+,-]?[0-9]+[.,][0-9]+"
		/// </param>
		/// <returns>
		/// A Time instance.
		/// </returns>
		public static SportTime ParseSecondsString(string timestring) {
			
			//highest possible values of input to be respected:
			//{g,h,m,s}.{h; min. 1 char}
			
			//format {ss}.{fraction}
			string seconds;
			string fraction = "0";
			bool isNegative = false;

			if (timestring.StartsWith("-") || timestring.StartsWith("+")) {
				if (timestring.Substring(0, 1) == "-") {
					isNegative = true;
				}
				timestring = timestring.TrimStart('+', '-');
			}

			int indexOfPoint = timestring.IndexOf('.');
			if (indexOfPoint >= 0) {
				seconds = timestring.Substring(0, indexOfPoint);
				if (indexOfPoint + 1 < timestring.Length) {
					fraction = timestring.Substring(indexOfPoint + 1);
				}
			} else {
				seconds = timestring;
			}

			try {
				// The whole-seconds part is scaled by 10^7 ticks per second, and the fraction is
				// right-padded to seven digits so its digits land in tick positions. For example,
				// "5.43" becomes 5 * 10,000,000 + 4,300,000 = 54,300,000 ticks. A fraction longer
				// than seven digits is not shortened, so it would be read as more than one second.
				long seconds2Ticks = (long.Parse(seconds) * (long)(Math.Pow(10.0, TIMESPAN_SIZE)));
				long FractionalTicks = long.Parse(fraction.PadRight(TIMESPAN_SIZE, '0'));

				SportTime result = new SportTime(seconds2Ticks + FractionalTicks);
				if (isNegative) {
					result.BaseSpan = result.BaseSpan.Negate();
				}
				return result;
			} catch (Exception exc) {
				SportTime result = new SportTime();
				BRARETEC.Exceptions.ExceptionHandler.HandleException(exc, "SportTime ParseSecondsString: " + timestring, result);
				return result;
			}
		}

		/// <summary>
		/// Parses a string of with digits deviding and postfixing time elements such as hours (:), mins (:),
		/// seconds (.), and better using splitting on the millis (.)
		/// into a Time object.
		/// </summary>
		/// <param name="timestring">
		/// A valid string of domain "[0-9:.]"
		/// </param>
		/// <returns>
		/// A Time instance.
		/// </returns>
		public static SportTime ParseFormattedChecked(string timestring) {
			if (!CheckIfFormatted(timestring)) {
				return new SportTime();
			}
			return ParseFormatted(timestring);
		}

		/// <summary>
		/// Parses a string of with digits deviding and postfixing time elements such as hours (:), mins (:),
		/// seconds (.), and better using splitting on the millis (.)
		/// into a Time object.
		/// </summary>
		/// <param name="timestring">
		/// A valid string of domain "[0-9:.]"
		/// </param>
		/// <returns>
		/// A Time instance.
		/// </returns>
		public static SportTime ParseFormatted(string timestring) {
			//highest possible values of input to be respected:
			//{g,h,m,s}.{h; min. 1 char}
			bool isNegative = false;

			//format {ss}.{fraction}
			string seconds = "";
			List<string> fields = new List<string>();
			string fraction = "0";
			if (timestring.StartsWith("-") || timestring.StartsWith("+")) {
				if (timestring.Substring(0, 1) == "-") {
					isNegative = true;
				}
				timestring = timestring.TrimStart('+', '-');
			}

			// Only the last '.' can open a fraction, and only when it comes after the first ':'.
			// In "1.02:03:04" the '.' separates days from hours, and the string has no fraction.
			// In "2:03.5" the ".5" is the fraction. A string with no ':' has an IndexOf of -1, so
			// any '.' in it counts as the fraction.
			int indexOfMillis = timestring.LastIndexOf('.');
			if (indexOfMillis >= 0 && indexOfMillis > timestring.IndexOf(':')) {
				seconds = timestring.Substring(0, indexOfMillis);
				if (indexOfMillis + 1 < timestring.Length) {
					fraction = timestring.Substring(indexOfMillis + 1);
				}
			} else {
				seconds = timestring;
			}
			fields = seconds.Split(':', '.').ToList();

			// Missing leading fields are filled with "00" so the parse below always sees at least
			// hours, minutes and seconds. For example, "3:07" becomes ["00","3","07"].
			while (fields.Count < 3) {
				fields.Insert(0, "00");
			}

			try {
				long ticks = 0;
				// Four fields mean days.hours:minutes:seconds, and they are rebuilt in the form
				// TimeSpan.Parse expects.
				if (fields.Count > 3) {
					// The fraction is added after TimeSpan parsing, so its ticks always carry the
					// sign set by isNegative below.
					ticks = TimeSpan.Parse(fields[0] + "." + fields[1] + ConstSeperatorHoursMinutes + fields[2] + ConstSeperatorMinutesSeconds + fields[3]).Ticks + long.Parse(fraction.PadRight(TIMESPAN_SIZE, '0'));
				} else if (int.Parse(fields[0]) > 23) {
					//hours beyond a day are kept as hours
					ticks = new TimeSpan(int.Parse(fields[0]), int.Parse(fields[1]), int.Parse(fields[2])).Ticks + long.Parse(fraction.PadRight(TIMESPAN_SIZE, '0'));
				} else {
					// TimeSpan.Parse reads "h:m:s" as hours, minutes and seconds, and the
					// separators come from the constants above. The fraction ticks are added
					// separately because the fraction was split off before parsing.
					ticks = TimeSpan.Parse(fields[0] + ConstSeperatorHoursMinutes + fields[1] + ConstSeperatorMinutesSeconds + fields[2]).Ticks + long.Parse(fraction.PadRight(TIMESPAN_SIZE, '0'));
				}

				if (isNegative) {
					return new SportTime(new TimeSpan(ticks).Negate());
				} else {
					return new SportTime(ticks);
				}
			} catch (Exception exc) {
				SportTime result = new SportTime();
				BRARETEC.Exceptions.ExceptionHandler.HandleException(exc, "SportTime ParseFormatted: " + timestring, result);
				return result;
			}

		}
		#endregion

		#region Copy Related Methods

		public object Clone() {
			return new SportTime(this.BaseSpan.Ticks);
		}

		public SportTime Copy() {
			return new SportTime(this.BaseSpan.Ticks);
		}

		#endregion


		/// <summary>
		/// Calculates the hashcode of the underlying BaseSpan
		/// </summary>
		/// <returns>
		/// Hash of the underlying BaseSpan, i.E. the Ticks stored in a long object from TimeSpan
		/// </returns>
		public override int GetHashCode() {
			return this.BaseSpan.GetHashCode();
		}

	}
}
