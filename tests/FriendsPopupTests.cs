using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class FriendsPopupTests : EngineTest
{
	/// <summary>
	/// Builds a stable row with ten horse fields, filling the unused ones with empty strings; each
	/// horse is a tilde-separated list of key=value pairs.
	/// </summary>
	static JObject Stable(string objectId, string fbId, params string[] horses)
	{
		var row = new JObject { ["objectId"] = objectId, ["fb_id"] = fbId };
		for (int i = 1; i <= 10; i++) row["horse" + i] = i <= horses.Length ? horses[i - 1] : "";
		return row;
	}

	static string Text(Transform row, string label) { return row.Find(label).GetComponent<UILabel>().text; }

	[Fact]
	public void EachFriendsStableListsItsHorsesAboveAHundredUntilClosed()
	{
		StandInSettings.Root["parse"] = new JObject { ["UserStables"] = new JArray(
			Stable("s1", "1002", "name=Star~attr1=120~tier=2", "name=Dusty~attr1=100", "Plain", "name=Comet~tier=3~attr1=150"),
			Stable("s2", "1003", "name=Blaze~attr1=101")) };
		var friends = new List<FacebookManager.Friend> {
			new FacebookManager.Friend { Id = "1002", Name = "Bob Hill" },
			new FacebookManager.Friend { Id = "1003", Name = "Cy Moss" },
			new FacebookManager.Friend { Id = "1004", Name = "Dee Ray" } };
		Boot();
		var popup = Object.Instantiate(Resources.Load<GameObject>("Popups/FriendsPopup"), ScreenManager.Instance.PopupParent);
		var script = popup.GetComponent<PopupFriendsScript>();
		// Input is held as an opening popup would hold it, so the close can be shown to release
		// it.
		InputThief.Instance.ActivateHidden();
		script.InitializeNewPopup("popupInviteFriendsTitle", "popupInviteFriends", new PopupButton("OKAY"), friends);
		Assert.True(EngineLoop.RunUntil(() => script.FriendParent.childCount == 3, 3f));
		EngineLoop.Run(2f);

		Assert.Equal("Invite your friends and earn free horseshoes!", script.BodyLabel.text);
		var rows = script.FriendParent.Cast<Transform>().ToList();
		// Dusty at exactly 100 and Plain with no attr1 are left out, giving three rows; Blaze has
		// no tier and shows 1.
		Assert.Equal(new[] { "Bob Hill Star 2 120", "Bob Hill Comet 3 150", "Cy Moss Blaze 1 101" },
			rows.Select(r => string.Join(" ", new[] { "FriendNameLabel", "HorseNameLabel", "TierLabel", "Attr1Label" }.Select(l => Text(r, l)))));
		// Row y positions fall by 80 each: 0, -80, -160.
		Assert.Equal(new[] { 0f, -80f, -160f }, rows.Select(r => r.localPosition.y));

		var button = popup.transform.Find("PopupContainer/ButtonOne");
		Assert.Equal("OKAY", Text(button, "Label"));
		button.SendMessage("OnClick");
		EngineLoop.Run(0.5f);
		Assert.True(popup == null);
		Assert.False(InputThief.Instance.IsActive);
	}
}
