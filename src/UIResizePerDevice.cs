using UnityEngine;

public class UIResizePerDevice : MonoBehaviour
{
	public float iPhoneWideScale = 1f; // scale for iphone's widescreens
	public float iPhoneScale = 0.9f; // scale for iphones
	public float iPadScale = 0.8f;
	
	private ScreenType screenType = ScreenType.ipad;
	
	// Use this for initialization
	private void Awake()
	{
		screenType = Device.screenType;
	}
	
	// Use this for initialization
	private void Start()
	{
		Vector3 scaleVec;
		
		if (screenType == ScreenType.iphoneWide) {
			scaleVec = Vector3.one * iPhoneWideScale;
		} else if (screenType == ScreenType.iphone) {
			scaleVec = Vector3.one * iPhoneScale;
		} else {
			scaleVec = Vector3.one * iPadScale;
		}
		
		transform.localScale = scaleVec;
	}
}
