using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the race track's lanes, set up in the race scene.
/// </summary>
public class LaneManager : MonoBehaviour
{
	public static LaneManager Instance;

	public List<LaneData> LaneDataList;

	void Awake()
	{
		Instance = this;
	}
}

[System.Serializable]
public class LaneData
{
	public Transform FINISH_SPOT;
}
