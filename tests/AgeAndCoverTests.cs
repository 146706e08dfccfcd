/*
 * Walks two screens through taps and engine frames: the age picker, with its list of ages and its
 * links to the terms and privacy pages, and the magazine cover with its posed foal. Tap sends
 * OnClick to an object found by name, and the tests then step the engine so that screen changes
 * and delayed button states can take effect before they are checked.
 */
using System.Linq;
using StandIn.Android;
using UnityEngine;
using Xunit;

public class AgeAndCoverTests : EngineTest
{
	static void Tap(string name) { GameObject.Find(name).SendMessage("OnClick"); }

	[Fact]
	public void AgeListRunsFrom13To99CentresOn21AndKeepsThePickedAge()
	{
		Boot();
		ScreenManager.Instance.InitializeNewScreen("AgeSelectionScreen");
		EngineLoop.Run(0.2f);
		var grid = GameObject.Find("ScrollGrid").transform;
		// Ages 13 to 99 inclusive give 99 - 13 + 1 = 87 children, so index 86 is the last one,
		// labelled "99".
		Assert.Equal(87, grid.childCount);
		Assert.Equal("99", grid.GetChild(86).GetComponent<UILabel>().text);
		var centerer = GameObject.Find("Centerer").GetComponent<UICenterOnChild>();
		// Children are named after their age, which is why grid.Find("34") can pick the row to
		// centre on.
		Assert.Equal("21", centerer.centeredObject.name);
		centerer.CenterOn(grid.Find("34"));
		Tap("ContinueButton");
		// The picked age is stored at the tap itself, before the 0.6-second move to the horse
		// appearance screen.
		Assert.Equal(34, UserDataManager.Instance.userData.age);
		EngineLoop.Run(0.6f);
		Assert.Equal(Screens.SCREEN_HORSEAPPEARANCE, ScreenManager.Instance.CurrentScreen.name);
		ScreenManager.Instance.GoBack();
		// After going back, one frame lets the age screen return before its buttons are tapped.
		EngineLoop.Step();

		Tap("BtnTos");
		// The links open only after the confirmation's YES; OpenedUrls records each opened
		// address.
		Tap("YES");
		Assert.Equal("http://bit.ly/JalveNexTOS", Application.OpenedUrls.Last());
		EngineLoop.Step();
		Tap("BtnPrivacy");
		Tap("YES");
		Assert.Equal("http://bit.ly/JalveNexPRIVACY", Application.OpenedUrls.Last());
	}

	[Fact]
	public void MagazineCoverPosesTheFoalSharesWithoutButtonsAndGoesBack()
	{
		Boot();
		// Making the tier-2 horse a foal is what makes the cover show the foal model.
		UserHorseManager.GetHorseByTier(2).lifeStage = Horse.LifeStage.FOAL;
		ScreenManager.Instance.InitializeNewScreen("MagazineCoverScreen");
		EngineLoop.Step();
		var cover = ScreenManager.Instance.CurrentScreen.transform;
		var foal = cover.Find("Foal3DUI(Clone)");
		Assert.Equal("FrozenIdle", foal.Find("AlmostGrownUpFoal").GetComponent<HorseAnimationHelper>().Pose);
		Assert.Equal(355f, foal.localScale.x);
		Assert.Equal(-12.78f, foal.Find("3DCAMERA").localPosition.z, 2);
		Assert.Equal("bay", foal.Find("AlmostGrownUpFoal/Body").GetComponent<Renderer>().material.mainTexture.name);
		Assert.False(HUDScript.Instance.gameObject.activeSelf);
		// The exit button appears only after a delay, hence the 2.5 seconds.
		EngineLoop.Run(2.5f);
		Assert.True(cover.Find("ExitButton").gameObject.activeSelf);

		Tap("ShareButton");
		// Sharing hides the exit button at once; one frame later the PNG share intent has gone out
		// and the share button is visible again.
		Assert.False(cover.Find("ExitButton").gameObject.activeSelf);
		EngineLoop.Step();
		Assert.StartsWith("Share: android.intent.action.SEND image/png", AndroidDevice.Told.Last());
		Assert.True(cover.Find("ShareButton").gameObject.activeSelf);

		Tap("ExitButton");
		Assert.Equal(Screens.SCREEN_FOALTRAINING, ScreenManager.Instance.CurrentScreen.name);
		Assert.True(HUDScript.Instance.gameObject.activeSelf);
	}
}
