// Stand-in for the Android immersive-mode plugin: a device call, only logged.
using UnityEngine;

public static class ImmersiveMode {
	public static void AddCurrentActivity() {
		Debug.Log("ImmersiveMode: current activity added");
	}
}
