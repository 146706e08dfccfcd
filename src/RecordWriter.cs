using System;
using System.Globalization;

/// <summary>
/// Anything whose state goes into the saved game writes its part of the MainRecord and reads it back.
/// </summary>
public interface RecordWriter {
	void WriteRecord(MainRecord mainRecord);
	void ReadRecord(MainRecord mainRecord);
}

public static class RecordUtils {
	public static T GetValueOrDefault<T>(T value, T defaultValue) where T : class {
		return value ?? defaultValue;
	}

	public static T GetValueOrDefault<T>(T? value, T defaultValue) where T : struct {
		return value ?? defaultValue;
	}

	/// <summary>Round-trip text of a UTC time, e.g. "2026-12-13T10:00:00.0000000Z".</summary>
	public static string Serialize(TTDateTime dateTime) {
		return dateTime.DateTime.ToString("o", CultureInfo.InvariantCulture);
	}

	/// <summary>Null for missing or unreadable text.</summary>
	public static TTDateTime DeserializeDateTime(string text) {
		DateTime parsed;
		if (string.IsNullOrEmpty(text) || !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed)) {
			return null;
		}
		return new TTDateTime(parsed);
	}
}
