/*
 * Checks animated interface parts over engine time: the daily bonus horse race, a highlight
 * circling a rectangle, a pulsing double glow, a line that grows while the game is paused, and the
 * lane fudger lining up finish spots. Each test opens a test view, runs the engine for set spans
 * of time, and compares positions, scales, sizes and alpha values at those moments, with
 * tolerances where the values are mid-animation.
 */
using UnityEngine;
using Xunit;

public class AnimatedComponentTests : EngineTest
{
	[Fact]
	public void DailyBonusHorseRunsToTheLineRockingAndReportsItsPlace()
	{
		var view = OpenTestView("AnimatedComponents");
		var horse = view.transform.Find("Horse1").GetComponent<AnimatedDailyBonusHorse>();
		GameObject reportedLabel = null; int reportedIndex = 0;
		// The event is static, so the handler is removed in finally to keep it from reaching other
		// tests.
		AnimatedDailyBonusHorse.FinishHandler handler = (label, idx) => { reportedLabel = label; reportedIndex = idx; };
		AnimatedDailyBonusHorse.OnFinishLineCrossed += handler;
		try
		{
			EngineLoop.Step();
			Assert.False(horse.MyPlaceLabel.activeSelf);
			horse.StartRace(2f);
			// At 1.2 s the horse is partway (x between 150 and 250) and tilted; by 2.2 s it stands
			// at 345 and has reported place 1; 0.2 s later the tilt is back to 0.
			EngineLoop.Run(1.2f);
			Assert.InRange(horse.transform.localPosition.x, 150f, 250f);
			Assert.NotEqual(0f, horse.transform.localEulerAngles.z);
			Assert.Null(reportedLabel);
			EngineLoop.Run(1f);
			Assert.Equal(345f, horse.transform.localPosition.x);
			Assert.Same(horse.MyPlaceLabel, reportedLabel);
			Assert.Equal(1, reportedIndex);
			EngineLoop.Run(0.2f);
			Assert.Equal(0f, horse.transform.localEulerAngles.z, 2);
		}
		finally { AnimatedDailyBonusHorse.OnFinishLineCrossed -= handler; }
	}

	[Fact]
	public void RectHighlightCirclesItsRectangleStretchingEachSide()
	{
		var view = OpenTestView("AnimatedComponents");
		var sprite = view.transform.Find("Highlight").GetComponent<UISprite>();
		var lowerRight = view.transform.Find("LowerRight");
		EngineLoop.Step();
		int widest = 0;
		// Steps frame by frame through 0.65 s and keeps the widest width seen: the base width 50
		// plus a stretch of 107 gives 157.
		for (float t = 0; t < 0.65f; t += EngineLoop.FrameTime) { EngineLoop.Step(); widest = System.Math.Max(widest, sprite.width); }
		Assert.Equal(50 + 107, widest);
		EngineLoop.Run(0.05f);
		// About 0.7 s in, the highlight is at x 134 (LowerRight is at -134) and back to width 50.
		Assert.Equal(134f, sprite.transform.localPosition.x, 1);
		Assert.Equal(-134f, lowerRight.localPosition.x, 1);
		Assert.Equal(50, sprite.width);
		EngineLoop.Run(0.4f);
		Assert.Equal(-75f, sprite.transform.localPosition.y, 1);
		// The circuit must bring the highlight back to its start within a further 1.3 s.
		Assert.True(EngineLoop.RunUntil(() => sprite.transform.localPosition.magnitude < 0.01f, 1.3f), "back where it started");
	}

	[Fact]
	public void PulseHighlightGrowsAndFadesBothGlowsTheSecondLater()
	{
		var view = OpenTestView("AnimatedComponents");
		var pulse = view.transform.Find("Pulse").GetComponent<AnimatedPulseHighlight>();
		// At 0.2 s only the first glow has grown and faded; the second starts later, so it is
		// still at scale 1 and alpha 1.
		EngineLoop.Run(0.2f);
		Assert.True(pulse.glow1.transform.localScale.x > 1f && pulse.glow1.alpha < 1f);
		Assert.Equal(1f, pulse.glow2.transform.localScale.x);
		Assert.Equal(1f, pulse.glow2.alpha);
		EngineLoop.Run(0.8f);
		Assert.True(pulse.glow2.transform.localScale.x > 1.3f && pulse.glow2.alpha < 0.2f);
		EngineLoop.Run(0.1f);
		// At 1.1 s the first glow is small again, so the pulse repeats.
		Assert.True(pulse.glow1.transform.localScale.x < 1.2f, "the pulse starts over");
	}

	[Fact]
	public void LineExpandsFromNothingEvenWhileTheGameIsPaused()
	{
		var line = OpenTestView("AnimatedComponents").transform.Find("Line");
		Assert.Equal(0f, line.localScale.x);
		// With timeScale at 0 the line still grows, so its animation cannot depend on scaled time:
		// under 0.2 at 0.3 s, full size at 1.0 s.
		Time.timeScale = 0f;
		EngineLoop.Run(0.3f);
		Assert.True(line.localScale.x < 0.2f);
		EngineLoop.Run(0.7f);
		Assert.Equal(1f, line.localScale.x);
	}

	[Fact]
	public void LaneFudgerLinesTheSevenFinishSpotsUpBesideTheRail()
	{
		var lanes = OpenTestView("RaceLanes");
		EngineLoop.Step();
		InGameLaneFudger.Instance.FudgeLanes();
		EngineLoop.Run(7.5f);
		// The seventh lane's finish spot is still on its way after 7.5 s; its final x, -2.5132, is
		// the lower bound here.
		Assert.InRange(LaneManager.Instance.LaneDataList[6].FINISH_SPOT.localPosition.x, -2.5132f, -0.1f);
		EngineLoop.Run(7.6f);
		// Final spots are 0.01 apart: n = 1 gives -2.4532 and n = 7 gives -2.4532 - 0.06 =
		// -2.5132.
		for (int n = 1; n <= 7; n++)
			Assert.Equal(-2.4532f - 0.01f * (n - 1), lanes.transform.Find("Finish" + n).localPosition.x, 4);
	}
}
