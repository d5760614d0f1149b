/*
 * Disables the TweenColor on the same object in Awake, then a coroutine enables it after delay
 * seconds (1.75 by default).
 */
using UnityEngine;
using System.Collections;

public class DelayCallTweenColor : MonoBehaviour
{
    TweenColor _TweenColor;

    public float delay = 1.75f;

	void Awake () {
        //callInMenu fade in
        _TweenColor = GetComponent<TweenColor>();
        // Disabled at once, so the tween cannot start before the wait ends.
        _TweenColor.enabled = false;
        StartCoroutine(delayedCall(delay));
	}

    public IEnumerator delayedCall(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        _TweenColor.enabled = true;
    }
}
