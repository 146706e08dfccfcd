using System.Collections.Generic;

/// <summary>
/// The game's data tables: a header line, then one row a line, comma-separated.
/// </summary>
public static class DataRows {
	/// <summary>The rows after the header that have at least that many columns.</summary>
	public static IEnumerable<string[]> Read(string csv, int columns) {
		string[] lines = csv.Split('\n');
		for (int i = 1; i < lines.Length; i++) {
			string[] c = lines[i].Trim().Split(',');
			if (c.Length >= columns) yield return c;
		}
	}
}
