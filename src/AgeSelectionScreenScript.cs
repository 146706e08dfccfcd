/*
 * Lets the player pick an age from a centred scrolling list, stores it in the user data, then
 * moves on to the horse appearance screen. Start clones the template label once for each age from
 * 14 to 99, names each clone after its number, and centres the list on "21" shortly afterwards.
 * OnContinueClicked reads the centred label's name back as the age. ExitScreen then switches
 * screens and builds the registration parameters from that stored age.
 */
using UnityEngine;
using System.Collections.Generic;

public class AgeSelectionScreenScript : MonoBehaviour {

	public UIGrid ScrollGrid;
	public UILabel templateThirteen;
	public GameObject ContinueButton;
	public UICenterOnChild Centerer;
	
	// Use this for initialization
	void Start () {
		// Each clone's name and text are its number, so GameObject.Find and float.TryParse can
		// turn a label back into an age. The template itself stays as the first entry.
		for( int i = 14; i < 100; ++i ) {
			GameObject newGuy = Instantiate( templateThirteen.gameObject );
			newGuy.name = i.ToString();
			newGuy.transform.parent = ScrollGrid.transform;
			newGuy.transform.localPosition = Vector3.zero;
			// Assigning transform.parent keeps the world transform, so local position and scale
			// are reset before Reposition lays the labels out.
			newGuy.transform.localScale = Vector3.one;
			newGuy.GetComponent<UILabel>().text = i.ToString();
		}
		ScrollGrid.Reposition();
		// Centring runs 0.1 s later through Invoke instead of straight after Reposition.
		Invoke( "InitialCenter", 0.1f );
	}
	
	void InitialCenter() {
		// GameObject.Find searches the whole scene by name. If no active object named "21" exists,
		// the list is left where it is.
		GameObject twentyOne = GameObject.Find( "21" );
		if( twentyOne != null ) {
			Centerer.CenterOn( twentyOne.transform );
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void OnContinueClicked() {
		GameObject centeredObj = Centerer.centeredObject;
		// Stays 21 when no label is centred. A centred name such as "35" gives 35, and the cast to
		// int below loses nothing because every name is a whole number.
		float age = 21.0f;
		if( centeredObj != null ) {
			Logger.Debug( "Centeredobject is " + centeredObj );
			bool success = float.TryParse( centeredObj.name, out age );
			if( success ) {
				Logger.Debug( "User picked age of " + age.ToString( "N0" ) );
			}
		}

		UserDataManager.Instance.userData.age = (int) age;
		
		UIUtils.PunchScale( ContinueButton, Vector3.zero, 0.3f );
		
		// The screen change waits half a second, after the button punch has started.
		Invoke("ExitScreen", 0.5f);
		AudioManager.instance.PlayButtonSound();
	}
	
	void ExitScreen() {
		// The registration parameters below read the age stored in OnContinueClicked, so that
		// method must run before this one.
		ScreenManager.Instance.InitializeNewScreen( Screens.SCREEN_HORSEAPPEARANCE, ScreenTweens.TWEEN_LEFT, true );
		
		//Report to apsalar on the last step before we jump onto a horse ...
		ReportApsalarRegistration();
	}
	
	public void OnTosClicked() {
		// The popup sends the method name "OpenTOS" to this object, so renaming OpenTOS breaks the
		// YES button.
		PopupButton YesButton = new PopupButton( "YES", gameObject, "OpenTOS" );
		ScreenManager.Instance.CreateMiniPopup( iLoc.T( "popupExitToTos" ), YesButton );
	}
	
	public void OpenTOS() {
		Application.OpenURL( "http://bit.ly/JalveNexTOS" );
	}

	public void OnPrivacyClicked() {
		PopupButton YesButton = new PopupButton( "YES", gameObject, "OpenPrivacy" );
		ScreenManager.Instance.CreateMiniPopup( iLoc.T( "popupExitToPrivacy" ), YesButton );	
	}
	
	public void OpenPrivacy() {
		Application.OpenURL( "http://bit.ly/JalveNexPRIVACY" );
	}

	// Report to apsalar registration ...
	private void ReportApsalarRegistration() {
		// prepare parameters you want to send
		Dictionary<string, object> apsParams = new Dictionary<string, object>();
		// Add UID and RegType
		User userData = UserDataManager.Instance.userData;
		// With a Facebook id, that id is the uid and "rt" is "FB". Otherwise the Cognito identity
		// id is used and "rt" is "Ingame".
		if( ! string.IsNullOrEmpty( userData.facebookId ) ) {
			apsParams.Add( "uid", userData.facebookId );
			apsParams.Add( "rt", "FB" );
		} else {
			apsParams.Add( "uid", AWSManager.Instance.GetCognitoId() );
			apsParams.Add( "rt", "Ingame" );
		}
		if( ! string.IsNullOrEmpty( userData.gender ) ) {
			apsParams.Add( "g", userData.gender );
		}
		if( ! string.IsNullOrEmpty( userData.email ) ) {
			apsParams.Add( "em", userData.email );
		}
		// Add age
		apsParams.Add( "age", userData.age );

		// SEM
		apsParams.Add( "sem", string.Empty );
		// Latitude
		apsParams.Add( "lat", string.Empty );
		// Longtitude
		apsParams.Add( "lon", string.Empty );
	}
}
