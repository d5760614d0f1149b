// Stand-in for PlayerPrefsX (PlayerPrefs extension): booleans kept as 0/1 ints in PlayerPrefs.
using UnityEngine;

public static class PlayerPrefsX {
	public static bool GetBool(string name) {
		return PlayerPrefs.GetInt(name) == 1;
	}

	public static void SetBool(string name, bool value) {
		PlayerPrefs.SetInt(name, value ? 1 : 0);
	}
}
