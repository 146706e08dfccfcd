/*
 * Forwards a message, and optionally an image, to Twitter, Facebook or an Android mail send
 * through share helpers, choosing the helper overload by whether a texture was given. The debug
 * methods capture the current screen in a chosen texture format and tweet it, so the same
 * screenshot path can be tried with different formats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialInterface : MonoBehaviour
{
    public static SocialInterface Instance;

	private void Awake()
	{
		Instance = this;
	}

    public void DoBestTweet(string message, Texture2D texture = null)
    {
        if (texture != null)
        {
            UM_ShareUtility.TwitterShare(message, texture);
        }
        else
        {
            UM_ShareUtility.TwitterShare(message);
        }
    }

	public void DoBestFacebook(string message, Texture2D texture = null)
	{
		if (texture != null)
		{
			UM_ShareUtility.FacebookShare(message, texture);
		}
		else
		{
			UM_ShareUtility.FacebookShare(message);
		}
	}

    public void DoBestEmail(string message, Texture2D texture)
    {
		AndroidSocialGate.SendMail((string)iLoc.T((LocalizationKey)"emailFeedbackSubject"), message, (string)iLoc.T((LocalizationKey)"emailFeedbackSubject"), "feedback@game-support.example", texture);
	}

	public void DoBestEmail(string message)
	{
		DoBestEmail(message, null);
	}
    public void DebugTweetARGB32()
    {
        StartCoroutine(GetScreenshot(TextureFormat.ARGB32));
    }
    public void DebugTweetRGBAHalf()
    {
        StartCoroutine(GetScreenshot(TextureFormat.RGBAHalf));
    }
    public void DebugTweetRGB24()
    {
        StartCoroutine(GetScreenshot(TextureFormat.RGB24));
    }
    /// <summary>
    /// Waiting for the end of the frame first lets ReadPixels copy the fully rendered frame; Apply
    /// then pushes the copied pixels to the texture before it is shared.
    /// </summary>
    private IEnumerator GetScreenshot(TextureFormat format)
    {
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, format, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        yield return new WaitForEndOfFrame();

        SocialInterface.Instance.DoBestTweet("Debug tweet! ", tex);
    }
}
