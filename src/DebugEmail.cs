/*
 * Sends a support email with a screenshot attached: a click asks the SA_ScreenShotMaker singleton
 * for a capture, and the ready event hands the texture to SocialInterface.DoBestEmail along with a
 * fixed HTML body. GetDebugInformationString builds an HTML report of the active horse, its
 * current missions, the user's resources and the horse's upgrade levels, with each entry ending in
 * "<br/>".
 */
using UnityEngine;

public class DebugEmail : MonoBehaviour
{
  // Use this for initialization
  void Start ()
  {
      
  }
  
  // Update is called once per frame
  void Update ()
  {
  
  }

  /// <summary>
  /// Subscribes before asking for the screenshot, so the callback is in place when the screenshot
  /// arrives; a second click before then does not subscribe it twice.
  /// </summary>
  public void OnEmailClick()
  {
    SA_Singleton<SA_ScreenShotMaker>.Instance.OnScreenshotReady -= OnEmailReady;
    SA_Singleton<SA_ScreenShotMaker>.Instance.OnScreenshotReady += OnEmailReady;
    SA_Singleton<SA_ScreenShotMaker>.Instance.GetScreenshot();
  }

  void OnEmailReady(Texture2D screenGrab)
  {
    // Unsubscribing as soon as the capture arrives means a later screenshot taken for some other
    // purpose does not send another email.
    SA_Singleton<SA_ScreenShotMaker>.Instance.OnScreenshotReady -= OnEmailReady;

    // The body is HTML, so the line break is written as <br/> rather than a newline.
    SocialInterface.Instance.DoBestEmail("<strong>Let us know if you are having any issues and we'll get back to you right away!</strong><br/>", screenGrab);
  }

  string GetDebugInformationString()
  {
    string debugString = string.Empty;
    if (UserDataManager.Instance != null)
    {
      // Without an active horse there is nothing to report, so the whole string becomes a single
      // error message.
      if (UserHorseManager.GetActiveHorse() != null)
      {
        Horse horse = UserHorseManager.GetActiveHorse();
        RegionDataManager regionManager = RegionDataManager.Instance;
        User user = UserDataManager.Instance.userData;

        debugString += "Active Horse: " + horse.name + ", jockey: " + horse.jockeyname + ", breed: " + horse.breed +
          ", tier: " + horse.tier + "<br/>";
        debugString += "Attribs: " + horse.attr1 + ", " + horse.attr2 + ", "
          + horse.attr3 + ", " + horse.attr4 + "<br/>";
        debugString += "Form: " + horse.attr5 + "<br/>";
        debugString += "Color: " + horse.horsecolor + "<br/>";
        debugString += "Amateur mission: " +
        regionManager.GetCurAmateurMission(-1).objective + "<br/>";
        debugString += "Major missions: " +
        regionManager.GetCurMajorMission(-1).objective + "<br/>";
        debugString += "Training mission: " +
        regionManager.GetCurTrainingMission(-1).objective + "<br/>";
        // For example: "Resources: 5 energy, 1200 cash, 10 horseshoes<br/>".
        debugString += "Resources: " + user.energy + " energy, " + user.cash +
        " cash, " + user.premium + " horseshoes<br/>";

        debugString += "Upgrade indexes:";
        // Upgrade ids come from the list for the horse's tier, and each one is appended as "
        // id=level", for example " 1=3".
        foreach (string upgradeId in UpgradeManager.Instance.GetUpgradesList(horse.tier))
        {
          debugString += " " + upgradeId + "=" + horse.GetCurrentLevelIndexForUpgrade(upgradeId);
        }
        debugString += "<br/>";
      }
      else
      {
        // This assignment replaces the string rather than appending to it, and the same goes for
        // the outer branch.
        debugString = "UserDataManager.ActiveHorse() is null!";
      }
    }
    else
    {
      debugString = "UserDataManager is null!";
    }
    return debugString;
  }
}
