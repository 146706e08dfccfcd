/*
 * Shows a popup listing friends' horses. InitializeNewPopup sets the body text and optional
 * button, scales the panel in, and starts a coroutine that launches one Parse lookup per friend
 * about a second apart. Each lookup finds the friend's stable record, reads up to ten horse
 * strings and parses them into Horse objects, then adds a row for each qualifying horse under
 * FriendParent and re-lays out the grid. The button both fires the caller's callback and closes
 * the popup, which scales out, destroys itself and deactivates the InputThief.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using Parse;

public class PopupFriendsScript : MonoBehaviour
{
	public UILabel BodyLabel;
	
	public GameObject ButtonOne;

    public GameObject Scrim;
    public GameObject PopupContainer;
    
    [Header("Scrollview Things")]
	public GameObject FriendPrefab;
	/// <summary>
	/// Rows are parented here; this object must carry a UIGrid, which is repositioned after each
	/// friend's rows are added.
	/// </summary>
	public Transform  FriendParent;

    private void Awake()
    {
 
    }

    // Can be called publicly to setup popup
    public void InitializeNewPopup(LocalizationKey title, LocalizationKey body, PopupButton button1, List<FacebookManager.Friend> friends)
    {
        BodyLabel.text = (string)iLoc.T(body);
        
        ButtonOne.SetActive(false);
        
        // Buttons
        if (button1 != null)
            InitButton(ButtonOne, button1);

        // Animate popup
        PopupContainer.transform.DOScale(1f, 0.3f).SetDelay(0.01f).SetEase(Ease.OutBack).OnComplete(new TweenCallback(this.OnPopupShown));
        
        StartCoroutine(DownloadHorsesFromFriends(friends));
    }

    // Initializes a button
    private void InitButton(GameObject btnObj, PopupButton btnScript)
    {
        btnObj.SetActive(true);

        UILabel lbl = btnObj.transform.FindChild("Label").GetComponent<UILabel>();
        lbl.text = (string)iLoc.T((LocalizationKey)btnScript.ButtonLabel);

        // The existing UIButtonMessage sends the caller's callback, and the one added below sends
        // OnCloseClicked to this popup, so a single click does both.
        UIButtonMessage msg = btnObj.GetComponent<UIButtonMessage>();
        msg.functionName = btnScript.ButtonCallback;
        msg.target = btnScript.ButtonCallbackObject;

        UIButtonMessage msg2 = btnObj.AddComponent<UIButtonMessage>();
        msg2.functionName = "OnCloseClicked";
        msg2.target = this.gameObject;
    }

    // Close clicked
    private void OnCloseClicked()
    {
        // Play sfx
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlayButtonSound();
        }

        PopupContainer.transform.DOScale(0f, 0.3f).SetEase(Ease.OutExpo).OnComplete(new TweenCallback(this.OnPopupHidden));
    }

    private void OnPopupShown()
    {

    }

    private void OnPopupHidden()
    {
        // Unity defers Destroy to the end of the frame, so the InputThief call below still runs.
        Destroy(this.gameObject);

        // Tell the InputThief to resume
        InputThief.Instance.Deactivate();
    }
    
    IEnumerator DownloadHorsesFromFriends(List<FacebookManager.Friend> friends)
    {
        foreach (FacebookManager.Friend friend in friends)
        {
            // Lookups are not awaited; each runs in its own coroutine, so with five friends the
            // fifth query starts about 3.96 seconds after the first while earlier ones may still
            // be pending.
            StartCoroutine(GetHorsesFromParseForUser(friend));
            
            // Throttle the queries to about one per second
            yield return new WaitForSeconds(0.99f);
        }
    }
    
    IEnumerator GetHorsesFromParseForUser(FacebookManager.Friend friend)
    {
        FriendHorses fh = new FriendHorses();
        fh.Friend = friend;
        
        // ok so config horses
        ArrayList horseArray = new ArrayList();
        
        ParseObject foundObject = null;
        
        // Find that user
        var query = ParseObject.GetQuery("UserStables")
            .WhereEqualTo("fb_id", friend.Id);
        
        // The continuation runs off the main thread and only stores the match; when several
        // records share the fb_id, the last one enumerated wins. Unity calls wait for the loop
        // below, which polls once per frame until the task finishes.
        var queryTask = query.FindAsync().ContinueWith(t => 
        {
            IEnumerable<ParseObject> results = t.Result;
            foreach (var result in results)
            {
                foundObject = result;
            }
        });           
        
        while (!queryTask.IsCompleted) yield return null;
        // If the query failed, t.Result throws inside the continuation, so foundObject stays null
        // and this friend gets no rows.
        if (queryTask.IsFaulted) Logger.Exception(queryTask.Exception);

        if (foundObject != null)
        {    
            for (int i = 1; i <= 10; i++)
            {       
                horseArray.Add(foundObject.Get<string>("horse" + i));
            }
        }       
        
        GetHorsesOutOfArray(horseArray, fh);
    }

    private void GetHorsesOutOfArray(ArrayList list, FriendHorses fh)
    {
        List<Horse> horses = new List<Horse>();
        
       	foreach (string configstring in list)
       	{  		
       		// Each string holds key=value pairs separated by '~'. Example:
       		// "name=Star~attr1=120~tier=2" gives three pairs that set name, attr1 and tier, and
       		// the horse is kept because 120 > 100; a string with no '~' is skipped entirely.
       		string[] variables = configstring.Split('~');
       		
       		if (variables.Length > 1)
       		{
	       		Horse h = new Horse(1);
	       		
	       		foreach (string s in variables)
	       		{
	       			string[] keyandvalue = s.Split('=');
	       			if (keyandvalue.Length > 1)
	       			{
	       				if (keyandvalue[0] == "name")
	       				{
	       					h.name = keyandvalue[1];
	       				}
	       				else if (keyandvalue[0] == "attr1")
	       				{
	       					// A non-numeric value makes int.Parse throw, which ends this call
	       					// before any row is created for this friend.
	       					h.attr1 = int.Parse(keyandvalue[1]);
	       				}
	       				else if (keyandvalue[0] == "attr2")
	       				{
	       					h.attr2 = int.Parse(keyandvalue[1]);
	       				}
	       				else if (keyandvalue[0] == "attr3")
	       				{
	       					h.attr3 = int.Parse(keyandvalue[1]);
	       				}
	       				else if (keyandvalue[0] == "attr4")
	       				{
	       					h.attr4 = int.Parse(keyandvalue[1]);
	       				}
	       				else if (keyandvalue[0] == "tier")
	       				{
	       					h.tier = int.Parse(keyandvalue[1]);
	       				}
	       				else if (keyandvalue[0] == "breed")
	       				{
	       					h.breed = keyandvalue[1];
	       				}
	       				else if (keyandvalue[0] == "horsecolor")
	       				{
	       					h.horsecolor = keyandvalue[1];
	       				}
    				}    			
	       		}
	       		
	       		// Only horses whose attr1 exceeds 100 get a row; unknown keys are ignored and a
	       		// repeated key keeps its last value.
	       		if (h.attr1 > 100)
	       		{
		       		horses.Add(h);
		       	}
    		}
    	}
    	
    	foreach(Horse h in horses)
    	{
    		GameObject friend = Instantiate(FriendPrefab) as GameObject;
    		FriendHorseComponent fhc = friend.GetComponent<FriendHorseComponent>();
			if (fhc != null)
				fhc.SetData(fh.Friend, h);
			
			friend.transform.SetParent(FriendParent);
    		friend.transform.localScale = Vector3.one;
    		friend.transform.localPosition = Vector3.zero;
    	}
    	
    	// Every row is placed at the local origin above, so this layout pass is what spreads them
    	// out.
    	FriendParent.gameObject.GetComponent<UIGrid>().Reposition();
    }
    
    public class FriendHorses
    {
    	public List<Horse> Horses;
    	public FacebookManager.Friend Friend; 	
    }
}
