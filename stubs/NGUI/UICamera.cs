// Stand-in for NGUI's UICamera: the current touch, and the host's way to tap, press and drag a widget's GameObject.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always, BasedOnDelta }
	public class MouseOrTouch
	{
		public Vector2 delta;
		public GameObject pressed;
		public ClickNotification clickNotification = ClickNotification.Always;
	}
	public static MouseOrTouch currentTouch = new MouseOrTouch();

	static bool Hit(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider c = go.collider;
		return c == null || c.enabled;
	}

	// A tap: press and release on the same object, which NGUI turns into OnClick.
	public static void Click(GameObject go) { Press(go, true); Press(go, false); }

	// Pressed: a new touch, OnPress(true). Released: OnPress(false), then OnClick unless a receiver set clickNotification None.
	public static void Press(GameObject go, bool pressed)
	{
		if (pressed)
		{
			currentTouch = new MouseOrTouch();
			if (!Hit(go)) { Debug.LogWarning("UICamera: cannot touch " + (go == null ? "null" : go.name + " (inactive or collider off)")); return; }
			currentTouch.pressed = go;
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			return;
		}
		GameObject was = currentTouch.pressed;
		currentTouch.pressed = null;
		if (go == null || !go.activeInHierarchy) return;
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (was == go && currentTouch.clickNotification != ClickNotification.None && Hit(go))
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	public static void Drag(GameObject go, Vector2 delta)
	{
		if (go == null || !go.activeInHierarchy) return;
		currentTouch.delta = delta;
		go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
	}
}
