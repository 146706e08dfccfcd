/*
 * Runs a highlight sprite around a rectangle of _size. Animate1 to Animate4 each move one side
 * (right, down, left, up) and chain the next side through OnComplete, so the loop never ends. Each
 * leg also stretches the sprite along its direction for the first half of the leg and shrinks it
 * back for the second half.
 */
using UnityEngine;
using DG.Tweening;

public class AnimatedRectHighlight : MonoBehaviour {
	
	UISprite _highlight;
	Vector2 _highlightStandardSize;
	public Vector2 _size = new Vector2( 134.0f, 75.0f );
	public float moveSpeed = 200.0f;

	private float stretchPercent = 0.8f;
	
	public bool isLowerRight = false;
	
	/// <summary>
	/// The sprite must sit on this same object. With isLowerRight set, the loop starts with the
	/// leftward leg.
	/// </summary>
	void Start() {
		_highlight = GetComponent<UISprite>();
		_highlightStandardSize = new Vector2( _highlight.width, _highlight.height );
		
		if( isLowerRight ) {
			Animate3();
		} else {
			Animate1();
		}
	}
	
	void Animate1()
	{
		// A leg takes distance / moveSpeed seconds. With the defaults, a horizontal leg is 134 /
		// 200 = 0.67 s and a vertical leg is 75 / 200 = 0.375 s.
		transform.DOLocalMoveX( transform.localPosition.x + _size.x, _size.x / moveSpeed ).SetEase( Ease.Linear ).OnComplete( Animate2 );
		GrowWidth();
	}
	
	void Animate2()
	{
		transform.DOLocalMoveY( transform.localPosition.y - _size.y, _size.y / moveSpeed ).SetEase( Ease.Linear ).OnComplete( Animate3 );
		GrowHeight();
	}
	
	void Animate3()
	{
		transform.DOLocalMoveX( transform.localPosition.x - _size.x, _size.x / moveSpeed ).SetEase( Ease.Linear ).OnComplete( Animate4 );
		GrowWidth();
	}
	
	void Animate4()
	{
		transform.DOLocalMoveY( transform.localPosition.y + _size.y, _size.y / moveSpeed ).SetEase( Ease.Linear ).OnComplete( Animate1 );
		GrowHeight();
	}
	
	void GrowWidth()
	{
		// The width grows by 80% of the leg length. With the defaults, that is 134 × 0.8 = 107.2
		// added to the standard width, truncated to int.
		DOTween.To(()=> _highlight.width, x=> _highlight.width = x, (int)(_highlightStandardSize.x + _size.x * stretchPercent), (_size.x / moveSpeed) * 0.5f).OnComplete( ShrinkWidth ).SetEase(Ease.Linear);
	}
	
	void ShrinkWidth()
	{
		DOTween.To(()=> _highlight.width, x=> _highlight.width = x, (int)_highlightStandardSize.x, (_size.x / moveSpeed) * 0.5f).SetEase(Ease.Linear);
	}
	
	void GrowHeight()
	{
		DOTween.To(()=> _highlight.height, x=> _highlight.height = x, (int)(_highlightStandardSize.y + _size.y * stretchPercent), (_size.y / moveSpeed) * 0.5f).OnComplete( ShrinkHeight ).SetEase(Ease.Linear);
	}
	
	void ShrinkHeight()
	{
		DOTween.To(()=> _highlight.height, x=> _highlight.height = x, (int)_highlightStandardSize.y, (_size.y / moveSpeed) * 0.5f).SetEase(Ease.Linear);
	}
}
