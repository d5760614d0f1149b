// Stand-in for the banner ad service: keeps shown/deactivated state and logs; nothing is shown once ads are deactivated.
using UnityEngine;

public static class BannerAds {
	public static bool initialized, shown, deactivated;

	public static void Init() {
		initialized = true;
		Debug.Log("BannerAds: init");
	}

	public static void ShowBannerAd() {
		if (deactivated) return;
		shown = true;
		Debug.Log("BannerAds: banner shown");
	}

	public static void DestroyBannerAd() {
		if (shown) Debug.Log("BannerAds: banner hidden");
		shown = false;
	}

	public static void DeactivateAllAdvertisements() {
		deactivated = true;
		shown = false;
		Debug.Log("BannerAds: all advertisements deactivated");
	}
}
