/*
 * Pulses up to two glow sprites forever: each grows to 1.5× scale while fading to zero over one
 * second, then restarts. glow2 starts 0.25 s later.
 */
using UnityEngine;
using DG.Tweening;

public class AnimatedPulseHighlight : MonoBehaviour {
	
	public UISprite glow1;
	public UISprite glow2;
	
	float time = 1.0f;
	
	void Start () {
		
		if( glow1 != null ) {
			glow1.transform.DOScale( Vector3.one * 1.5f, time ).SetLoops( -1 );
			DOTween.To(()=> glow1.alpha, x=> glow1.alpha = x, 0.0f, time ).SetLoops( -1 );
		}
		
		if( glow2 != null ) {
			glow2.transform.DOScale( Vector3.one * 1.5f, time ).SetLoops( -1 ).SetDelay( 0.25f );
			DOTween.To(()=> glow2.alpha, x=> glow2.alpha = x, 0.0f, time ).SetLoops( -1 ).SetDelay( 0.25f );
		}

	}
	
	void Update () {
	
	}
}
