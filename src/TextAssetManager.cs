/*
 * Exposes text assets set in the Inspector through a static Instance that Awake assigns.
 */
using UnityEngine;

public class TextAssetManager : MonoBehaviour
{
	public static TextAssetManager Instance;
	
	public TextAsset TRAINING_ACTIVITY_DATA;
	public TextAsset UPGRADE_DATA;
	public TextAsset MYSTERYBOX_DATA;
	public TextAsset MISSION_DATA;
	
	void Awake()
	{
		Instance = this;
	}
}
