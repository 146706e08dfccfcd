/*
 * Animates one horse across the daily bonus track and reports its finish through a static event
 * that every horse shares. StartRace runs a linear move to x = 345 together with a looping wobble.
 * When the move completes, OnRaceFinish stops the wobble and raises the event with this horse's
 * place label and index.
 */
using DG.Tweening;
using UnityEngine;

public class AnimatedDailyBonusHorse : MonoBehaviour {
	private Tweener rotator;

	public GameObject MyPlaceLabel;
	public int MyIndex;

	#region OnFinishLineCrossed Event
	public delegate void FinishHandler( GameObject placeLabel, int myIdx );
	/// <summary>
	/// The event is static, so one listener hears the finish of every horse.
	/// </summary>
	public static event FinishHandler OnFinishLineCrossed;
	public static void RaiseHorseAcrossFinishLine( GameObject placeLabel, int myIdx ) {
		if ( OnFinishLineCrossed != null ) {
			OnFinishLineCrossed( placeLabel, myIdx );
		}
	}
	#endregion
	// Use this for initialization
	void Start () {
		MyPlaceLabel.SetActive( false );
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void StartRace( float time ) {
		transform.DOLocalMoveX( 345.0f, time, true ).SetEase( Ease.Linear ).OnComplete( OnRaceFinish ); 	
		// The horse tilts to -8° and back, yoyo style. A random delay of up to 0.5 s keeps the
		// horses from wobbling in step.
		rotator = transform.DOLocalRotate( new Vector3( 0.0f, 0.0f, -8.0f ), 0.4f ).SetLoops( 1000, LoopType.Yoyo ).SetDelay( UnityEngine.Random.Range( 0.0f, 0.5f ) ); 
	}
	
	void OnRaceFinish() {
		// The wobble is killed first so it cannot fight the 0.1 s tween that levels the horse.
		rotator.Kill( false );
		transform.DOLocalRotate( new Vector3( 0.0f, 0.0f, 0.0f ), 0.1f );
		RaiseHorseAcrossFinishLine( MyPlaceLabel, MyIndex );
	}
}
