/*
 * Scrolls its children sideways with momentum: OnDrag, which UIPlayerInfoPanel forwards to this
 * list, sets the velocity, and each Update adds it to the position, clamps between two bounds and
 * damps it by 0.9. A single highlight object can be moved under a chosen opponent.
 */
using UnityEngine;

public class UIOpponentList : MonoBehaviour
{
	public GameObject selectedOpponentHighlight;
	public float offset = 0;
	
	private float momentumX;
		
	public void HighlightOpponent(Vector3 pos) {
		selectedOpponentHighlight.transform.localPosition = new Vector3(pos.x, 0.0f, 0.0f);
		selectedOpponentHighlight.SetActive(true);
	}
	
	public void UnHighlightAll() {
		selectedOpponentHighlight.SetActive(false);
	}
	
	private void Update() {
		float maxLeft = -750.0f;
		// With 7 children the bound is -750 - 2*420 = -1590; with 5 or fewer the 0.25 floor gives
		// -855.
		float maxRight = maxLeft - Mathf.Max(0.25f, transform.childCount - 5) * 420;
		
		// Horizontal scrolling.
		Vector3 pos = transform.localPosition;
		pos.x += momentumX;
	
		// At either edge the position is pinned, the speed is capped at 20, and 5 per frame pushes
		// it back inward.
		if (pos.x > maxLeft)
		{
			pos.x = maxLeft;
			if (momentumX > 20) {
				momentumX = 20;
			}
			
			momentumX -= 5;
		}
		
		if ((pos.x < maxRight))
		{
			pos.x = maxRight;
			
			if (momentumX < -20) {
				momentumX = -20;
			}
			
			momentumX += 5;
		}
		
		transform.localPosition = pos;
		
		momentumX *= 0.9f;
	}
	
	public void OnDrag(Vector2 delta)
	{
		momentumX = delta.x;
		// Cancels the pending click, so finishing a drag does not also select an opponent.
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
	}
}
