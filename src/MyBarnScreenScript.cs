/*
 * Drives the barn screen: on start it resets the screen manager's last screen to the map, hides
 * the shared background, enables the main camera, shows the active horse's name and any foal
 * popup. Each of the three button handlers hides the foal popup, plays the button sound and
 * punch-scales the pressed button, then opens the breeding, upgrades or appearance screen through
 * a coroutine that waits 0.4 seconds. Breeding first checks tier and life stage and may show an
 * information popup instead.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class MyBarnScreenScript : MonoBehaviour
{
	public UILabel CurHorseLabel;
	
    // Use this for initialization
    void Start()
    {
        ScreenManager.Instance.ResetLastScreen(Screens.SCREEN_MAP);
        ScreenManager.Instance.SetBackgroundVisibility(false);
        
        BarnHelpers.Instance.EnableMainCamera();
        
        // Update horse label
    	CurHorseLabel.text = UserHorseManager.GetActiveHorse().name;
        
        // Foal Poppit
        FoalManager.Instance.ShowFoalPoppitIfExists();
    }

    public void OnBreedingSelect(GameObject btn)
    {
        FoalManager.Instance.HideFoalPoppit();
        
        // Play sfx
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlayButtonSound();
        }
        
        // Breeding targets the tier one above the current region. Example: region 2 gives nextTier
        // 3; the screen opens only if the tier-3 horse is still a baby and the active horse is an
        // adult. Otherwise the popup says a tier-2 adult is needed if the tier-3 horse is still a
        // baby, or that a tier-3 horse was already bred if it is not.
        int curRegion = RegionDataManager.Instance.CUR_REGION;
        string message = string.Empty;

        // If we're the last tier, we can't breed anymore
        if (curRegion == RegionDataManager.Instance.MAX_REGIONS)
        {
            // This early return shows the popup before the punch animation, so the button does not
            // animate at the last region.
            PopupButton btn1 = new PopupButton("OKAY", this.gameObject);
            message = "No new horses available at the end of the game.";
            ScreenManager.Instance.CreateFTUEPopup(iLoc.T("INFORMATION"),
                 iLoc.T("popupBreedingNotAvailable") + " " + message, btn1);
            return;
        }
        
        // Get the next tiers horse      
        int nextTier = curRegion + 1;
        Horse nextTierHorse = UserHorseManager.GetHorseByTier(nextTier);
        Horse curHorse = UserHorseManager.GetActiveHorse();
        
        // Play animation            	
       	UIUtils.PunchScale(btn);

        // Check if the next tier is available AND we have an adult horse of the correct tier
    	if (nextTierHorse.lifeStage == Horse.LifeStage.BABY && curHorse.lifeStage == Horse.LifeStage.ADULT)
    	{ 		
    		// Load screen
			StartCoroutine(LoadScreenWithDelay(Screens.SCREEN_HORSEBREEDING, 0.4f));
		}
		else
		{
			// Show horse breeding popup
   			PopupButton btn1 = new PopupButton("OKAY", this.gameObject);
   			
   			// Get message
   			if (nextTierHorse.lifeStage == Horse.LifeStage.BABY)
        	{
            	message = "You need an adult tier " + curRegion + " horse.";
        	}
        	else
        	{
				message = "You have already bred a tier " + nextTier + " horse.";
			}
            
            // The localized sentence is joined with the English message built above, which is not
            // itself localized.
            ScreenManager.Instance.CreateFTUEPopup(iLoc.T("INFORMATION"),
                 iLoc.T("popupBreedingNotAvailable") + " " + message, btn1);
		}   	
    }
    
    public void OnUpgradeSelect(GameObject btn)
    {
        FoalManager.Instance.HideFoalPoppit();
        
        // Play sfx
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlayButtonSound();
        }
        
        // Play animation            
        UIUtils.PunchScale(btn);
        
        // Load screen
        StartCoroutine(LoadScreenWithDelay(Screens.SCREEN_UPGRADES, 0.4f));
    }
    
    public void OnAppearanceSelect(GameObject btn)
    {
        FoalManager.Instance.HideFoalPoppit();
        
        // Play sfx
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlayButtonSound();
        }
        
        // Play animation            
        UIUtils.PunchScale(btn);
        
        // Load screen
        StartCoroutine(LoadScreenWithDelay(Screens.SCREEN_HORSEAPPEARANCE, 0.4f));
    }
    
	/// <summary>
	/// The wait gives the punch-scale animation time to play before the screen changes. The
	/// coroutine belongs to this component, so if the component is destroyed or deactivated before
	/// the delay ends, the new screen never loads.
	/// </summary>
	private IEnumerator LoadScreenWithDelay(string screenName, float delay = 0.4f)
	{
		// Delay
		yield return new WaitForSeconds(delay);
		
		ScreenManager.Instance.InitializeNewScreen(screenName, "TWEEN_NONE", true);
	}
}
