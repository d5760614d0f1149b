// Stand-in for NGUI's tweens (UITweener, TweenColor, TweenScale): run over their duration frame by frame while enabled.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public delegate void OnFinished(UITweener tween);
	public float duration = 1f;
	public OnFinished onFinished;
	float mFactor, mDir = 1f;

	public void Play(bool forward)
	{
		mDir = forward ? 1f : -1f;
		enabled = true;
	}

	/// <summary>
	/// Plays once with linear progress, while NGUI's UITweener also offers loop and ping-pong
	/// styles and easing methods.
	/// </summary>
	protected void Update()
	{
		mFactor += (duration > 0f ? Engine.frameTime / duration : 1f) * mDir;
		if (mFactor >= 1f || mFactor <= 0f)
		{
			mFactor = Mathf.Clamp01(mFactor);
			OnUpdate(mFactor, true);
			enabled = false;
			if (onFinished != null) onFinished(this);
		}
		else OnUpdate(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;

	public Color color
	{
		get
		{
			UIWidget w = GetComponentInChildren<UIWidget>();
			if (w != null) return w.color;
			return renderer != null ? renderer.material.color : Color.white;
		}
		set
		{
			UIWidget w = GetComponentInChildren<UIWidget>();
			if (w != null) w.color = value;
			else if (renderer != null) renderer.material.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) { color = Color.Lerp(from, to, factor); }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;
	protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = Vector3.Lerp(from, to, factor); }
}
