using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One race the player can run: where it is, what it needs and what it pays.
/// </summary>
public class Mission {
	public int region;
	/// <summary>"ftue", "amateur", "major", "training" or "seasonal".</summary>
	public string type;
	/// <summary>Position among the region's missions of the same type, from 1.</summary>
	public int idx;
	public string objective;
	public int energycost;
	public int reward;
	public CollectibleClass currency;
	public RaceType.RaceLength length;
	public RaceType.RaceWeather weather;
	/// <summary>True when the requirements must be met before racing, not only recommended.</summary>
	public bool lockedreqs;
	public float req_attr1;
	public float req_attr2;
	public float req_attr3;
	public float req_attr4;
	public float req_attr5;

	/// <summary>
	/// Reads the mission data: a header line, then one mission a line,
	/// region,type,idx,objective,energycost,reward,currency,length,weather,lockedreqs,req_attr1..req_attr5.
	/// </summary>
	public static List<Mission> Parse(string csv) {
		var missions = new List<Mission>();
		foreach (string[] c in DataRows.Read(csv, 15)) {
			missions.Add(new Mission {
				region = int.Parse(c[0]), type = c[1], idx = int.Parse(c[2]), objective = c[3],
				energycost = int.Parse(c[4]), reward = int.Parse(c[5]),
				currency = (CollectibleClass)Enum.Parse(typeof(CollectibleClass), c[6]),
				length = (RaceType.RaceLength)Enum.Parse(typeof(RaceType.RaceLength), c[7]),
				weather = (RaceType.RaceWeather)Enum.Parse(typeof(RaceType.RaceWeather), c[8]),
				lockedreqs = c[9] == "1",
				req_attr1 = Number(c[10]), req_attr2 = Number(c[11]), req_attr3 = Number(c[12]),
				req_attr4 = Number(c[13]), req_attr5 = Number(c[14])
			});
		}
		return missions;
	}

	static float Number(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}

public class RaceType {
	public enum RaceLength {
		QUARTER,
		FULL
	}

	public enum RaceWeather {
		CLEAR,
		SUNSET,
		RAINY
	}
}

/// <summary>What a reward or a mystery box is paid in.</summary>
public enum CollectibleClass {
	Cash,
	Premium,
	Gold
}
