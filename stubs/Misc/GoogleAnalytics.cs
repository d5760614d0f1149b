// Stand-in for the Google Analytics plugin: screen names recorded and logged.
using System.Collections.Generic;
using UnityEngine;

public static class GoogleAnalytics {
	public static List<string> screens = new List<string>();

	public static void LogScreen(string title) {
		screens.Add(title);
		Debug.Log("GoogleAnalytics: screen " + title);
	}
}
