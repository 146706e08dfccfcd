using UnityEngine;
using DG.Tweening;

//Tween the width of a sprite to create the linear expanding effect seen on the daily bonus screen under the Crown box.

[RequireComponent(typeof(UISprite))]
public class AnimatedLineExpand : MonoBehaviour {
	
	Transform spriteTransform;
		
	void Awake () {
		// Width starts at zero so the scale tween in Start can grow it to full.
		transform.localScale = new Vector3( 0.0f, transform.localScale.y, transform.localScale.z );
	}
	
	// Use this for initialization
	void Start () {
		// SetUpdate(true) runs the tween on unscaled time, so it plays even when timeScale is 0.
		transform.DOScaleX( 1.0f, 0.7f ).SetDelay(0.25f).SetUpdate(true);
	}
}
