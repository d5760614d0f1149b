// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UISlicedSprite, UITexture), UIPanel and UIAtlas: they keep their values, draw nothing.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public float alpha { get { return color.a; } set { color.a = value; } }
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
	public void MakePixelPerfect() { }
}

public class UISlicedSprite : UISprite { }

public class UITexture : UIWidget { }

public class UIPanel : MonoBehaviour
{
	float mAlpha = 1f;
	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
}

public class UIAtlas : MonoBehaviour
{
	[System.Serializable]
	public class Sprite { public string name; }
	public List<Sprite> spriteList = new List<Sprite>();
}
