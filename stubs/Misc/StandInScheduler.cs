// Stand-in helper for the plugin stand-ins (billing, Play Games, Photon): runs queued callbacks on a later engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class StandInScheduler : MonoBehaviour {
	static StandInScheduler instance;
	readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

	// Runs action on a frame after the current one (never inside the caller).
	public static void NextFrame(Action action) {
		if (instance == null) {
			GameObject go = new GameObject("~StandInScheduler");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<StandInScheduler>();
		}
		instance.queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
	}

	internal static void Clear() {
		if (instance != null) instance.queue.Clear();
	}

	void Update() {
		int now = Time.frameCount;
		List<Action> due = new List<Action>();
		for (int i = 0; i < queue.Count; i++) {
			if (queue[i].Key < now) { due.Add(queue[i].Value); queue.RemoveAt(i); i--; }
		}
		foreach (Action action in due) {
			try { action(); } catch (Exception e) { Debug.LogError(e.ToString()); }
		}
	}
}
