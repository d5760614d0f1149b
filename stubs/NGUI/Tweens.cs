// Stand-in for NGUI's tweens (UITweener, TweenColor, TweenScale): run over their duration frame by frame while enabled.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }
	public delegate void OnFinished(UITweener tween);
	public Style style = Style.Once;
	public float delay, duration = 1f;
	public bool ignoreTimeScale = true;
	public GameObject eventReceiver;
	public string callWhenFinished;
	public OnFinished onFinished;
	float mFactor, mDir = 1f, mWaited;

	public void Play(bool forward)
	{
		mDir = forward ? 1f : -1f;
		enabled = true;
	}

	protected void OnEnable() { mWaited = 0f; }

	protected void Update()
	{
		float dt = ignoreTimeScale ? Engine.frameTime : Time.deltaTime;
		if (mWaited < delay) { mWaited += dt; return; }
		mFactor += (duration > 0f ? dt / duration : 1f) * mDir;
		if (style == Style.Loop && mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		else if (style == Style.PingPong && mFactor > 1f) { mFactor = 2f - mFactor; mDir = -1f; }
		else if (style == Style.PingPong && mFactor < 0f) { mFactor = -mFactor; mDir = 1f; }
		if (style == Style.Once && (mFactor >= 1f || mFactor <= 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			OnUpdate(mFactor, true);
			enabled = false;
			if (onFinished != null) onFinished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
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
	public Vector3 scale { get { return transform.localScale; } set { transform.localScale = value; } }
	protected override void OnUpdate(float factor, bool isFinished) { scale = Vector3.Lerp(from, to, factor); }
}
