// Stand-in for the audio toolkit's AudioController: Play/Stop by audio id, keeps the playing ids and logs (no sound).
using System.Collections.Generic;
using UnityEngine;

public static class AudioController {
	public static HashSet<string> playing = new HashSet<string>();

	public static void Play(string audioID) {
		Play(audioID, 1f, 0f, 0f);
	}

	public static void Play(string audioID, float volume, float delay, float startTime) {
		playing.Add(audioID);
		Debug.Log("AudioController: play " + audioID + " (volume " + volume + ")");
	}

	public static void Stop(string audioID) {
		playing.Remove(audioID);
		Debug.Log("AudioController: stop " + audioID);
	}
}
