/*
 * Keeps one DateTime fixed to UTC by the constructor, so Unix-time conversion, AddMinutes,
 * comparison and subtraction all work on the same kind of value, and each of them returns a new
 * instance.
 */
using System;

/// <summary>
/// A point in time, always in UTC, with Unix-time conversions.
/// </summary>
public class TTDateTime : IComparable<TTDateTime> {
	static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	readonly DateTime _dateTime;

	public TTDateTime(DateTime dateTime) {
		// A Local time is converted to UTC, while an Unspecified time is only relabelled as UTC,
		// so its clock reading is kept unshifted, e.g. 12:00 stays 12:00.
		_dateTime = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
	}

	public static TTDateTime Now {
		get { return new TTDateTime(DateTime.UtcNow); }
	}

	public DateTime DateTime {
		get { return _dateTime; }
	}

	/// <summary>Whole seconds since 1970-01-01 UTC.</summary>
	public long UnixTime {
		// The cast truncates toward zero, so 90.9 seconds after the epoch gives 90, and times
		// before 1970 give negative values.
		get { return (long)(_dateTime - Epoch).TotalSeconds; }
	}

	public static TTDateTime FromUnixTime(long seconds) {
		return new TTDateTime(Epoch.AddSeconds(seconds));
	}

	public TTDateTime AddMinutes(double minutes) {
		return new TTDateTime(_dateTime.AddMinutes(minutes));
	}

	public int CompareTo(TTDateTime other) {
		return _dateTime.CompareTo(other._dateTime);
	}

	public static bool operator <(TTDateTime a, TTDateTime b) { return a.CompareTo(b) < 0; }
	public static bool operator >(TTDateTime a, TTDateTime b) { return a.CompareTo(b) > 0; }
	public static bool operator <=(TTDateTime a, TTDateTime b) { return a.CompareTo(b) <= 0; }
	public static bool operator >=(TTDateTime a, TTDateTime b) { return a.CompareTo(b) >= 0; }
	public static TimeSpan operator -(TTDateTime a, TTDateTime b) { return a._dateTime - b._dateTime; }

	public override string ToString() {
		return RecordUtils.Serialize(this);
	}
}
