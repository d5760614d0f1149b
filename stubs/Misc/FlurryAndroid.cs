// Stand-in for the Flurry analytics plugin: session starts recorded and logged.
using System.Collections.Generic;
using UnityEngine;

public static class FlurryAndroid {
	public static List<string> sessions = new List<string>();

	public static void onStartSession(string apiKey, bool initializeInAppPurchases, bool enableTestAds) {
		sessions.Add(apiKey);
		Debug.Log("FlurryAndroid: session started (" + apiKey + ")");
	}
}
