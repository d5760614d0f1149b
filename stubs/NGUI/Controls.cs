// Stand-in for NGUI's controls (UIButton, UIImageButton, UICheckbox, UISlider, UIButtonMessage): state kept, messages sent as NGUI does.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// <summary>
	/// Only toggles the collider here, while NGUI's UIButton also updates its colour to show the
	/// disabled state.
	/// </summary>
	public bool isEnabled
	{
		get { Collider c = collider; return c != null && c.enabled; }
		set { Collider c = collider; if (c != null) c.enabled = value; }
	}
}

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite, hoverSprite, pressedSprite;
	/// <summary>
	/// hoverSprite is never used here, while NGUI's UIImageButton swaps to it on hover.
	/// </summary>
	protected void OnPress(bool pressed)
	{
		if (enabled && target != null) target.spriteName = pressed ? pressedSprite : normalSprite;
	}
}

public class UICheckbox : MonoBehaviour
{
	public bool isChecked = true;
	public GameObject eventReceiver;
	public string functionName;
	protected void OnClick()
	{
		if (!enabled) return;
		isChecked = !isChecked;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UISlider : MonoBehaviour
{
	float mValue = 1f;
	public float sliderValue { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;
	protected void OnClick() { if (enabled) Send(); }
	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject t = target != null ? target : gameObject;
		t.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
