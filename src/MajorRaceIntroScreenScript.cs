/*
 * Plays the intro for the active mission's race. The race name slides in from the left, and when
 * it lands DoRaceLabelDrift scales up the scrim, the separator and the special sprite. Awake
 * zeroes those scales so they stay invisible until then. Major races also slide the reward in from
 * the right. Seasonal races hide the reward and set a season sprite instead. A tap moves the game
 * flow to the countdown.
 */
using UnityEngine;
using DG.Tweening;

public class MajorRaceIntroScreenScript : MonoBehaviour {

    public UISprite TextGradientScrim;
    public UILabel RaceLabel;

    public UILabel RaceRewardLabel;
    public GameObject LineSeparator;

    public UISprite SpecialSprite;

    public GameObject RewardContainer;

    void Awake() {
        LineSeparator.transform.localScale = Vector3.zero;
        TextGradientScrim.transform.localScale = Vector3.zero;
        SpecialSprite.transform.localScale = Vector3.zero;
        // The sprite stays blank unless Start picks one for a seasonal race.
        SpecialSprite.spriteName = string.Empty;
    }

    void Start() {
        Mission _ActiveMission = UserDataManager.Instance._activeMission;
        // For example, region 2 and mission index 3 give "t2major3_name".
        string raceNameKey = "t" + RegionDataManager.Instance.CUR_VIEWING_REGION + "major" + _ActiveMission.idx + "_name";
        RaceLabel.text = iLoc.T(raceNameKey);

        // The label starts off-screen at x -1200 with its y kept. After a 1 second delay it moves
        // to -20 over 0.5 seconds, and the whoosh plays when it starts.
        RaceLabel.transform.localPosition = new Vector3(-1200.0f, RaceLabel.transform.localPosition.y, 0.0f);
        RaceLabel.transform.DOLocalMoveX(-20.0f, 0.5f).SetDelay(1.0f).SetEase(Ease.InSine).OnComplete(DoRaceLabelDrift).OnStart(() => {
            AudioManager.instance.PlayWhooshSound();
        });

        if (_ActiveMission.type == "major") {
            // For example, 12500 becomes "12,500".
            RaceRewardLabel.text = _ActiveMission.reward.ToString("#,##0");
            RaceRewardLabel.transform.localPosition = new Vector3(1200.0f, RaceRewardLabel.transform.localPosition.y, 0.0f);
            RaceRewardLabel.transform.DOLocalMoveX(20.0f, 0.5f).SetDelay(1.0f).SetEase(Ease.InSine).OnComplete(DoRaceRewardLabelDrift);
        } else if (_ActiveMission.type == "seasonal") {
            RewardContainer.SetActive(false);

            SpecialSprite.spriteName = TimedSeasonManager.GetSpriteNameFromRaceIndex(_ActiveMission.idx);
            SpecialSprite.gameObject.SetActive(true);
        }
    }

    void DoRaceLabelDrift() {
        // The scrim grows over 0.5 seconds, while the separator and sprite grow faster, over 0.15
        // seconds.
        TextGradientScrim.transform.DOScale(Vector3.one, 0.5f);
        LineSeparator.transform.DOScale(1.0f, 0.15f);
        SpecialSprite.transform.DOScale(1.0f, 0.15f);
    }

    void DoRaceRewardLabelDrift() {
    }

    public void OnTapToContinue() {
        AudioManager.instance.PlayButtonSound();

        // The countdown state is set before the bugle plays and the music stops.
        InGameFlowManager.Instance.SetState(InGameFlowManager.FlowState.Countdown);

        if (AudioManager.instance != null) {
            AudioManager.instance.PlayBugleSound();
            AudioManager.instance.StopBackgroundMusic();
        }
    }
}
