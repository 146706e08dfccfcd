using UnityEngine;

/// <summary>
/// A row of the friends popup: the friend's name and the horse's name, tier and first attribute.
/// </summary>
public class FriendHorseComponent : MonoBehaviour {
	public UILabel FriendNameLabel;
	public UILabel HorseNameLabel;
	public UILabel TierLabel;
	public UILabel Attr1Label;

	public void SetData(FacebookManager.Friend friend, Horse horse) {
		FriendNameLabel.text = friend.Name;
		HorseNameLabel.text = horse.name;
		TierLabel.text = horse.tier.ToString();
		Attr1Label.text = horse.attr1.ToString("0");
	}
}
