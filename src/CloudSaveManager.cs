/*
 * Batches cloud saves of the user data to a Parse backend. Callers queue a save, and a coroutine
 * that runs while saving is allowed checks the queue about every 30 seconds, starting at most one
 * save per check. The record is serialized to JSON and stored in a "userData" field, either on the
 * object whose id the user data already holds or on a new object whose id is then written back.
 * Resume starts the checking loop and Suspend stops it.
 */
using Newtonsoft.Json;
using Parse;
using System.Collections;
using UnityEngine;

public class CloudSaveManager : MonoBehaviour
{
	public static CloudSaveManager Instance;
    private bool _isSaveQueued;
    private bool _isSavingAllowed = true;
    /// <summary>
    /// One-second ticks since the last check or save; SaveUserData resets it, so a forced save at
    /// tick 20 pushes the next queued check out to about 30 seconds after that save.
    /// </summary>
    private int _secsCounted = 0;
    
	private void Awake()
	{
		Instance = this;
	}

    private void Start()
	{
		
	}

    public void DoCloudSave(bool forceImmediate = false)
    {
        if (forceImmediate)
        {
            SaveUserData();
        }
        else
        {
            _isSaveQueued = true;
        }
    }

    private IEnumerator SaveChecker()
    {
		while(_secsCounted < 30 && _isSavingAllowed)
        {
			yield return new WaitForSeconds(1.0f);
            _secsCounted++;
        }
		
		if(_isSavingAllowed)
        {
			Logger.Debug("<color=white>[CloudSaveManager] Checking for Queued Save</color>");
			
			if (_isSaveQueued)
            {
                _isSaveQueued = false;
                SaveUserData();
            }
			
			_secsCounted = 0;
			StartCoroutine(SaveChecker());
        }
	}

    private void SaveUserData()
    {
        _secsCounted = 0;
        string userData = JsonConvert.SerializeObject(UserDataManager.Instance.userData.GenerateRecord());

        if (UserDataManager.Instance.userData.parseObjectId != null)
        {
            var query = ParseObject.GetQuery("UserDataManager");
            query.GetAsync(UserDataManager.Instance.userData.parseObjectId).ContinueWith(t => {
                if (t.IsFaulted)
                {
                    // Queued again, so the next check retries the save.
                    Logger.Exception(t.Exception);
                    _isSaveQueued = true;
                    return;
                }
                ParseObject myParseObject = t.Result;
                myParseObject["userData"] = userData;
                myParseObject.SaveAsync();
            });
        }
        else
        {
			ParseObject myParseObject = new ParseObject("UserDataManager");
			myParseObject["userData"] = userData;
			myParseObject.SaveAsync().ContinueWith(t =>
           	{
                UserDataManager.Instance.userData.parseObjectId = myParseObject.ObjectId;
            });
        }
    }
	
	public void Suspend()
	{
		_isSavingAllowed = false;
		StopAllCoroutines();
	}
	
	public void Resume()
	{
		_isSavingAllowed = true;
		StartCoroutine(SaveChecker());
	}
}
