/*
 * Checks the screen manager's transition events, back handling and popups. Receiver serves as the
 * target for a popup button and records each message it gets.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ScreenTests : EngineTest
{
	public class Receiver : MonoBehaviour
	{
		public readonly List<string> Calls = new List<string>();
		/// <summary>
		/// Reached by name through the popup button's "OnYes" message, not by a direct call.
		/// </summary>
		void OnYes() { Calls.Add("yes"); }
	}

	static ScreenManager Screens_ { get { return ScreenManager.Instance; } }

	[Fact]
	public void ScreensAnnounceThemselvesOnceInAndBackReturnsOrIsHandled()
	{
		Boot();
		EngineLoop.Step();
		var arrived = new List<string>();
		ScreenManager.OnScreenTransitionIn += name => arrived.Add(name);
		Screens_.InitializeNewScreen(Screens.SCREEN_MAP);
		// OnScreenTransitionIn fires on the next step, not inside InitializeNewScreen.
		Assert.Empty(arrived);
		EngineLoop.Step();
		Assert.Equal(new[] { Screens.SCREEN_MAP }, arrived);
		Assert.Equal("MapScreen", Screens_.CurrentScreen.name);

		// A tweened switch announces the new screen only after its tween. 0.2s is too early and
		// 0.4s is enough, by which time the old screen is gone.
		Screens_.InitializeNewScreen(Screens.SCREEN_OPTIONS, ScreenTweens.TWEEN_UP, true);
		EngineLoop.Run(0.2f);
		Assert.Single(arrived);
		EngineLoop.Run(0.2f);
		Assert.Equal(Screens.SCREEN_OPTIONS, arrived[1]);
		Assert.Null(GameObject.Find("MapScreen"));

		int handled = 0;
		ScreenManager.BackPressedHandler handler = () => handled++;
		// While an OnBackPressed handler is subscribed, Escape goes to it and the screen stays.
		// Once it is removed, the back button returns to the map.
		ScreenManager.OnBackPressed += handler;
		HUDScript.Instance.EnableBackButton();
		Input.PressKey(KeyCode.Escape);
		EngineLoop.Step();
		Assert.Equal(1, handled);
		Assert.Equal("OptionsScreen", Screens_.CurrentScreen.name);
		ScreenManager.OnBackPressed -= handler;
		GameObject.Find("BackButton").SendMessage("OnClick");
		EngineLoop.Step();
		Assert.Equal("MapScreen", Screens_.CurrentScreen.name);

		// ResetLastScreen replaces the back target, so GoBack opens the loading screen.
		Screens_.ResetLastScreen(Screens.SCREEN_LOADING);
		Screens_.GoBack();
		Assert.Equal("LoadingScreen", Screens_.CurrentScreen.name);
	}

	[Fact]
	public void PopupButtonsCallTheirTargetThenClose()
	{
		Boot();
		var receiver = new GameObject("Receiver").AddComponent<Receiver>();
		Screens_.CreatePopup(iLoc.T("CONFIRMATION"), iLoc.T("lblExitConfirmation"), true,
			new PopupButton("YES", receiver.gameObject, "OnYes"), new PopupButton("NO THANKS", null, string.Empty));
		Screens_.CreateMiniPopup(iLoc.T("popupEarnedHorseshoe"), new PopupButton("OKAY!"));
		EngineLoop.Step();
		// Two popups are queued, and the mini popup keeps IsPopupActive true after the first one
		// closes.
		Assert.True(Screens_.IsPopupActive);
		var popup = GameObject.Find("Popup");
		Assert.Equal("Do you really want to leave the game?", popup.transform.Find("Body").GetComponent<UILabel>().text);
		// With two buttons the third slot is hidden, and the close button is hidden too.
		Assert.False(popup.transform.Find("Button3").gameObject.activeSelf);
		Assert.False(popup.transform.Find("CloseButton").gameObject.activeSelf);

		GameObject.Find("YES").SendMessage("OnClick");
		EngineLoop.Step();
		// YES sends OnYes to its target once, then closes its popup.
		Assert.Equal(new[] { "yes" }, receiver.Calls);
		Assert.Null(GameObject.Find("Popup"));
		Assert.True(Screens_.IsPopupActive);
		GameObject.Find("OKAY!").SendMessage("OnClick");
		EngineLoop.Step();
		Assert.False(Screens_.IsPopupActive);

		// The FTUE popup is given localization keys. With these flags it shows the celebration and
		// hides the close button.
		Screens_.CreateFTUEPopup("tutPhaseTwoTitle", "tutPhaseTwoBody", new PopupButton("OKAY"), false, true);
		var ftue = GameObject.Find("FTUEPopup");
		Assert.Equal("NICE RACE!", ftue.transform.Find("Title").GetComponent<UILabel>().text);
		Assert.True(ftue.transform.Find("Celebration").gameObject.activeSelf);
		Assert.False(ftue.transform.Find("CloseButton").gameObject.activeSelf);
	}
}
