/*
 * Tweens the finish spots of the first seven lanes along local X over 15 seconds, so they end in a
 * tight row at RAIL_X, each lane TARGET_SPACE further toward negative X than the one before.
 */
using UnityEngine;
using DG.Tweening;

public class InGameLaneFudger : MonoBehaviour
{
	public static InGameLaneFudger Instance;
	
	public Transform Lane1;
	public Transform Lane2;
	public Transform Lane3;
	public Transform Lane4;
	public Transform Lane5;
	public Transform Lane6;
	public Transform Lane7;

	public float RAIL_X = -2.4532f;
	public float TARGET_SPACE = 0.01f;
	
	private void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Needs LaneDataList to hold at least seven entries; with the defaults, lane 4 ends at -2.4532
	/// - 3 * 0.01 = -2.4832.
	/// </summary>
	public void FudgeLanes()
	{
		Lane1 = LaneManager.Instance.LaneDataList[0].FINISH_SPOT;
		Lane2 = LaneManager.Instance.LaneDataList[1].FINISH_SPOT;
		Lane3 = LaneManager.Instance.LaneDataList[2].FINISH_SPOT;
		Lane4 = LaneManager.Instance.LaneDataList[3].FINISH_SPOT;
		Lane5 = LaneManager.Instance.LaneDataList[4].FINISH_SPOT;
		Lane6 = LaneManager.Instance.LaneDataList[5].FINISH_SPOT;
		Lane7 = LaneManager.Instance.LaneDataList[6].FINISH_SPOT;

		Lane1.transform.DOLocalMoveX(RAIL_X, 15.0f);
		Lane2.transform.DOLocalMoveX(RAIL_X - (TARGET_SPACE * 1), 15.0f);
		Lane3.transform.DOLocalMoveX(RAIL_X - (TARGET_SPACE * 2), 15.0f);
		Lane4.transform.DOLocalMoveX(RAIL_X - (TARGET_SPACE * 3), 15.0f);
		Lane5.transform.DOLocalMoveX(RAIL_X - (TARGET_SPACE * 4), 15.0f);
		Lane6.transform.DOLocalMoveX(RAIL_X - (TARGET_SPACE * 5), 15.0f);
		Lane7.transform.DOLocalMoveX(RAIL_X - (TARGET_SPACE * 6), 15.0f);
	}
}
